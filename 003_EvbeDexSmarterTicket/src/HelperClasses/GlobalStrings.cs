namespace EvbeDex.SmarterTicket.HelperClasses
{
    /// <summary>
    /// This class holds all of the keys to items in the global resource file.  Strings are gathered from resource file in program through UIHelper classes.
    /// </summary>
    public class GlobalStrings
    {
        /// <summary>
        /// The "@" prefix is part of each key. Changing a value breaks lookups unless the resource
        /// file entry changes with it.
        /// </summary>
        public const string SmarterTicket = "@SmarterTicket";
        public const string SmarterTicket_Professional_Edition = "@SmarterTicket_Professional_Edition";
        public const string SmarterTicket_Free_Edition = "@SmarterTicket_Free_Edition";
        
        private GlobalStrings() { }
    }
}
