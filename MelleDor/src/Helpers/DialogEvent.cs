/*
 * Event arguments carrying one arbitrary object, set once at construction and read-only
 * afterwards.
 */
using System;

namespace MelleDor.Helpers
{
    public class DialogEvent : EventArgs
    {
        public object Object { get; private set; }

        private DialogEvent() { }

        public DialogEvent(object obj)
        {
            Object = obj;
        }
    }
}
