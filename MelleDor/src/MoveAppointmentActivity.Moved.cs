namespace MelleDor
{
    public partial class MoveAppointmentActivity
    {
        /// <summary>
        /// The page's back action after a successful move: back to the appointment, which reads the new time.
        /// </summary>
        private void AppointmentMoved()
        {
            RunOnMyUIThread(Finish);
        }
    }
}
