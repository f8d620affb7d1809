/*
 * Holds one Active flag that only derived classes, like FSDState, can set.
 */
using System;

namespace FastSendDriver
{
    public class StateBase
    {
        public Boolean Active { get; protected set; }
    } // EOC
} // EON
