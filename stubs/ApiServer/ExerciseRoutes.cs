// Stand-in of the practice's web API: the routes of the exercise screens.
namespace ApiServer
{
    public partial class StandInServer
    {
        void AddExerciseRoutes()
        {
        }
    }
}
