// Stand-in for the maker's user-service client UPSClient_PCL: the team member's time off that the team schedule returns.
using System;

namespace UPSClient_PCL.Models
{
    public class TemplateOptions
    {
        /// <summary>
        /// A team member's holiday or time off.
        /// </summary>
        public class Holiday
        {
            public string Name, Email;
            public DateTime StartDate, EndDate;
        }
    }
}
