/*
 * Looks up an agent group by ID and, only if the group is found, its department, then exposes both
 * through read-only properties. If the group is not found, _group and _dept stay null and every
 * property throws NullReferenceException.
 */
using EvbeDex.SmarterTicket.Data;

using DataAgentGroup = EvbeDex.SmarterTicket.Data.AgentGroup;
using DataDepartment = EvbeDex.SmarterTicket.Data.Department;

namespace EvbeDex.SmarterTicket.HelperClasses.Archiving
{
    /// <summary>
    /// Provides useful information regarding a ticket's group.
    /// </summary>
    internal class GroupInfo
    {
        private DataAgentGroup _group;
        private DataDepartment _dept;
        
        public GroupInfo(int groupID)
        {
            _group = DataAgentGroup.Get(groupID);
            if (_group != null)
                _dept = DataDepartment.Get(_group.DepartmentID);
        }

        public int GroupID
        {
            get { return _group.GroupID; }
        }
        
        public string GroupName
        {
            get { return _group.GroupName; }
        }

        public bool IsGroupDeleted
        {
            get { return _group.IsDeleted; }
        }
        
        public int DepartmentID
        {
            get { return _dept.DepartmentID; }
        }
        
        public string DepartmentName
        {
            get { return _dept.DepartmentName; }
        }

    }
}
