namespace MelleDor.Core.Model
{
    /// <summary>
    /// The information of one week of an e-exercise program.
    /// </summary>
    public class EExerciseProgramInformation
    {
        public int Id { get; set; }

        public int WeekNr { get; set; }

        public string Title { get; set; }
    }
}
