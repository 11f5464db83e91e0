// Stand-in of the practice's web API: the routes of the form screens.
namespace ApiServer
{
    public partial class StandInServer
    {
        void AddFormRoutes()
        {
        }
    }
}
