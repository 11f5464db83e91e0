// Stand-in of the practice's web API: the routes of the appointment screens.
namespace ApiServer
{
    public partial class StandInServer
    {
        void AddAppointmentRoutes()
        {
        }
    }
}
