/*
 * Declares the delegate signature for handlers receiving a sender and a DialogEvent.
 */
using MelleDor.Helpers;

namespace MelleDor.Helpers
{
    public delegate void DialogEventHandler(object sender, DialogEvent e);
}
