/*
 * Binds each model type to a repository. The first group keeps its rows in the database file
 * shared by all accounts. The second group keeps them in each account's own file, and every call
 * there is limited to that account's rows. The classes add nothing of their own except
 * ProgramResultRepository, which narrows an account's results to one program through the protected
 * column query.
 */
using System.Collections.Generic;
using MelleDor.Core.Model;

namespace MelleDor.DAL
{
    public sealed class AccountRepository : GlobalRepository<Account> { }
    public sealed class AppTextRepository : GlobalRepository<AppText> { }
    public sealed class GlobalStateStorageRepository : GlobalRepository<GlobalStateStorage> { }
    public sealed class LocationRepository : GlobalRepository<Location> { }
    public sealed class PracticeRepository : GlobalRepository<Practice> { }

    public sealed class AppointmentRepository : AccountScopedRepository<Appointment3> { }
    public sealed class ClientRepository : AccountScopedRepository<Client> { }
    public sealed class EExerciseRepository : AccountScopedRepository<EExerciseProgram> { }
    public sealed class NewsItemRepository : AccountScopedRepository<NewsItem3> { }
    public sealed class PractitionerRepository : AccountScopedRepository<Practitioner> { }
    public sealed class ProgramRepository : AccountScopedRepository<Program> { }
    public sealed class RawMediaRepository : AccountScopedRepository<RawMedia> { }
    public sealed class SettingsRepository : AccountScopedRepository<SettingsContainer> { }
    public sealed class UnsynchronisedProgramRepository : AccountScopedRepository<UnsynchronisedProgram> { }
    public sealed class UnsynchronisedProgramResultRepository : AccountScopedRepository<UnsynchronisedProgramResult> { }

    public sealed class ProgramResultRepository : AccountScopedRepository<Core.Model.ProgramResult>
    {
        /// <summary>The account's results of one program.</summary>
        public static IEnumerable<Core.Model.ProgramResult> GetAll(Account account, int programId)
        {
            // The column is named after the property, so the query reads "where AccountId = ? and
            // "ProgramId" = ?" and is bound to the account's id and programId.
            return GetAll(account, nameof(Core.Model.ProgramResult.ProgramId), programId);
        }
    }
}
