// Stand-in of the practice's web API: the routes of the news screens.
namespace ApiServer
{
    public partial class StandInServer
    {
        void AddNewsRoutes()
        {
        }
    }
}
