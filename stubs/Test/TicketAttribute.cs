// Stand-in for the maker's shared library TORRADOR.Library, which can't be had: the ticket marker
// that the task handler's classes and methods carry.
using System;

namespace TORRADOR.Library.Test.Attributes
{
    /// <summary>
    /// Names the ticket that a piece of code was written for.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class TicketAttribute : Attribute
    {
        public int    Id      { get; set; }
        public string Summary { get; set; }
    }
}
