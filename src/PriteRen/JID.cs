/*
 * JID wraps a raw user@domain/resource string and derives each part from the first '@' and the
 * first '/' on every access. Nothing is cached, and rawJid can be set only by this class or its
 * subclasses.
 */
using UnityEngine;
using System;

namespace PriteRen
{
    public class JID
    {
        public JID(string inJid) 
        { 
            rawJid = inJid;
        }
        public JID (string username, string domain) { rawJid = username + "@" + domain; }
        public JID (string username, string domain, string resource) { rawJid = username + "@" + domain + "/" + resource; }

        public string rawJid {get; protected set; }

        /// <summary>
        /// A JID with no '@' has an empty userName.
        /// </summary>
        public string userName { get { int p = rawJid.IndexOf('@'); if (p == -1) return string.Empty; else return rawJid.Substring(0, p); } }
        public string domain
        {
            get 
            {
                // Without an '@', start becomes 0 and the domain runs from the beginning. For
                // example, "a@b/c" gives start 2 and end 3, so the domain is "b".
                int start = rawJid.IndexOf('@') + 1;
                int end = rawJid.IndexOf('/');
                if (start <= 0) start = 0;
                if (end < 0) return rawJid.Substring(start);
                else return rawJid.Substring(start, end - start); 
            }
        }
        public string resource { get { int p = rawJid.IndexOf('/') + 1; if (p <= 0) return string.Empty; else return rawJid.Substring(p); } }

        public string StripResource 
        { 
            get
            {
                int loc = rawJid.IndexOf('/');
                if (loc < 0) return rawJid;
                return rawJid.Substring(0, loc);
            }
        }
        /// <summary>
        /// This always returns a new JID, even when there is no resource to strip.
        /// </summary>
        public JID StripResourceJid { get { int loc = rawJid.IndexOf('/'); if (loc < 0) return new JID(rawJid); return new JID(rawJid.Substring(0, loc)); } }
    };
};
