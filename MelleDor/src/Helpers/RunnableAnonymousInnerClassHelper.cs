/*
 * Wraps a .NET Action as a Java Runnable so it can be handed to Android APIs that expect
 * IRunnable; Run invokes the action on whichever thread calls it.
 */
using Android.Content;
using System;

namespace MelleDor.Helpers
{
    class RunnableAnonymousInnerClassHelper : Java.Lang.Object, Java.Lang.IRunnable
    {
        private readonly Context outerInstance;
        private Action runner;

        public RunnableAnonymousInnerClassHelper(Context outerInstance, Action runner)
        {
            this.outerInstance = outerInstance;
            this.runner = runner;
        }

        public void Run()
        {
            runner();
        }
    }
}
