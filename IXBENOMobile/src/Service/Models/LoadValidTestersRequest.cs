/*
 * Request and response pair for fetching tester accounts; each ValidTester gives a user name and
 * two lock flags.
 */
using System.Collections.Generic;

namespace IXBENO.Mobile.Service.Models
{
    public class LoadValidTestersRequest
    {
        public bool Something { get; set; }
    }
    public class LoadValidTestersResponse
    {
        public List< ValidTester > ValidUserNames { get; set; }
    }
    public class ValidTester
    {
        public string UserName { get; set; }
        public bool LockedToQA { get; set; }
        public bool LockedToDev { get; set; }
    }
}
