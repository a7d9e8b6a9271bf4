/*
 * Pairs two strings, Object and Name, with no behaviour.
 */
using System;

namespace ObneLin.Models
{
    public class Credits
    {
        public string Object { get; set; }

        public string Name { get; set; }
    }
}
