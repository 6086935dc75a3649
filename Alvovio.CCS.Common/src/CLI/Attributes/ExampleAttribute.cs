/*
 * Pairs an example string with a comment explaining it. AllowMultiple lets one target list several
 * examples, each as its own attribute instance.
 */
using System;

namespace Alvovio.CCS.Common.CLI.Attributes
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public class ExampleAttribute : System.Attribute
    {
        public ExampleAttribute(string example, string comment)
        {
            _Example = example;
            _Comment = comment;
        }

        string _Example;
        public string Example
        {
            get { return _Example; }
            set { _Example = value; }
        }

        string _Comment;
        public string Comment
        {
            get { return _Comment; }
            set { _Comment = value; }
        }
    }
}
