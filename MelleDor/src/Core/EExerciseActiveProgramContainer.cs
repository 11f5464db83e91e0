using System;
using System.Collections.Generic;
using MelleDor.Core.Model;

namespace MelleDor.Core
{
    /// <summary>
    /// The e-exercise program the app shows as the client's current one, with its weekly information.
    /// </summary>
    public class EExerciseActiveProgramContainer
    {
        public EExerciseActiveProgramContainer(EExerciseProgram program)
        {
            SetActiveProgram(program);
        }

        public EExerciseProgram Program { get; set; }

        /// <summary>When the program was set.</summary>
        public DateTime LastChecked { get; set; }

        public List<EExerciseProgramInformation> Information { get; set; }

        public void SetActiveProgram(EExerciseProgram program)
        {
            Program = program;
            Information = null;
            LastChecked = DateTime.Now;
        }

        /// <summary>The program's week now (1 in its first week), or -1 without a started program.</summary>
        public int GetCurrentWeek()
        {
            if (Program == null || Program.StartDate == DateTime.MinValue || Program.StartDate.Date > DateTime.Today)
            {
                return -1;
            }
            return (DateTime.Today - Program.StartDate.Date).Days / 7 + 1;
        }
    }
}
