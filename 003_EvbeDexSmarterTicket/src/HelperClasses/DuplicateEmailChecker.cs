/*
 * Counts recent messages per sender in memory and reports when one sender goes past a limit within
 * a sliding time window. Each Check first drops entries whose expiry has passed, then adds or
 * bumps the entry for the key and pushes its expiry KeepTime ahead, so a sender who keeps sending
 * never expires. All state lives in this instance's table, and ClearCache empties it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace EvbeDex.SmarterTicket.HelperClasses
{
    public class DuplicateEmailChecker
    {
        public TimeSpan KeepTime;
        public int Limit;
        private Hashtable htRecords = new Hashtable();

        /// <summary>
        /// keepTime_minutes fills the minutes argument of TimeSpan, so 90 gives a window of 1 hour
        /// 30 minutes.
        /// </summary>
        public DuplicateEmailChecker(int keepTime_minutes, int limit)
        {
            Init(new TimeSpan(0, 0, keepTime_minutes, 0, 0), limit);
        }

        private DuplicateEmailChecker(TimeSpan keepTime, int limit)
        {
            Init(keepTime, limit);
        }

        private void Init(TimeSpan keepTime, int limit)
        {
            KeepTime = keepTime;
            Limit = limit;
        }

        /// <summary>
        /// Returns false once the count for the key passes Limit: with Limit 3, the first three
        /// calls within the window return true and the fourth returns false. A first sighting
        /// always returns true, even when Limit is 0, because the limit is only compared in the
        /// else branch.
        /// </summary>
        public bool Check(string hash)
        {
            KillExpired();
            bool result = true;
            if (htRecords[hash] == null)
            {
                htRecords[hash] = new MailInfo(1, DateTime.Now.Add(KeepTime));
            }
            else
            {
                MailInfo mi = (MailInfo)htRecords[hash];
                mi.Count++;
                mi.Expiration = DateTime.Now.Add(KeepTime);
                if (mi.Count > Limit)
                {
                    result = false;
                }
            }

            return result;
        }

        public bool Check(string fromAddress, int subjectLen, int bodyLen)
        {
            return Check(GenerateHash(fromAddress, subjectLen, bodyLen));
        }

        /// <summary>
        /// The key is the address returned by MailHelper.GetEmailAddress; if that call throws, the
        /// raw text, lowercased and trimmed, is used instead.
        /// </summary>
        private static string GenerateHash(string fromAddress, int subjectLen, int bodyLen)
        {
            try
            {
                return MailHelper.GetEmailAddress(fromAddress);
            }
            catch
            {
                return fromAddress.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim();
            }
        }

        public void ClearCache()
        {
            htRecords.Clear();
        }

        private void KillExpired()
        {
            // Keys are collected first and removed in a second loop because a Hashtable cannot be
            // changed while its Keys are being enumerated.
            ArrayList keysToKill = new ArrayList(htRecords.Count);
            foreach (string key in htRecords.Keys)
            {
                if (((MailInfo)htRecords[key]).Expiration < DateTime.Now)
                {
                    keysToKill.Add(key);
                }
            }
            foreach (string key in keysToKill)
            {
                htRecords.Remove(key);
            }
        }

        private class MailInfo
        {
            public int Count;
            public DateTime Expiration;

            public MailInfo(int count, DateTime expiration)
            {
                Count = count;
                Expiration = expiration;
            }
        }
    }
}
