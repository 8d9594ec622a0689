/*
 * Entity for a log row: optional UserId, Action, PathAndQuery, Type, a timestamp, a Message,
 * ObjectOld and ObjectNew strings and an Href.
 */
using System;

namespace QUADARIO.Security
{
    public class Log : Entity<Log>
    {
        public Log() : base() { }
        public Log(bool defaults) : base(defaults) { }
        public int? Id { get; set; }
        public int? UserId { get; set; }
        public string Action { get; set; }
        public string PathAndQuery { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Inside this class the name DateTime refers to this property. Its type is still
        /// System.DateTime?.
        /// </summary>
        public DateTime? DateTime { get; set; }
        public string Message { get; set; }

        public string ObjectOld { get; set; }

        public string ObjectNew { get; set; }
		public string Href { get; set; }
	}
}
