/*
 * Records a user name together with the moment of a login.
 */
using System;

namespace LorreVo.Core.Models
{
    public class LoginEvent
    {
        public DateTime DateTime { get; set; }

        public string UserName { get; set; }
    }
}
