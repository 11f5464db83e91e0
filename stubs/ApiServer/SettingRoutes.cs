// Stand-in of the practice's web API: the routes of the setting screens.
namespace ApiServer
{
    public partial class StandInServer
    {
        void AddSettingRoutes()
        {
        }
    }
}
