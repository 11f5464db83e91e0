namespace MelleDor.Core
{
    /// <summary>
    /// What the exercise web screens (ProgramWeb, EExerciseWeb) open, as their "showInfo" extra: the
    /// e-exercise activities of the week, its tips and advice (information), or a home-exercise program.
    /// </summary>
    public enum ReadMode
    {
        EExercise = 1,
        TipsAdvice = 2,
        Program = 4
    }
}
