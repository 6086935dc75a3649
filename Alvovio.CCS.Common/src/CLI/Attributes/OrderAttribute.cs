/*
 * Carries an integer order that can be set only through the constructor.
 */
using System;

namespace Alvovio.CCS.Common.CLI.Attributes
{
    public class OrderAttribute : System.Attribute
    {
        public OrderAttribute(int order)
        {
            Order = order;
        }
        public int Order { get; private set; }
    }
}
