/*
 * Drives one sync run. After SetConfig has loaded the company code and LDAP settings, Run fetches
 * users from the directory through a service built by ServiceFactory, may write a replay file, and
 * then exports the users to the directory-sync service unless only the file was wanted. The run
 * logger is opened once validation passes and disposed in the finally block, while the program
 * logger collects console-style messages. The exit code is 0 on success and 1 when the fetch or
 * export fails. A missing company code throws before any run logging begins.
 */
using ADToBelterenSync.Domain;
using ADToBelterenSync.Domain.Entities;
using ADToBelterenSync.API.Configurations;
using ADToBelterenSync.API.Logging;
using ADToBelterenSync.API.Services;
using ADToBelterenSync.API.Services.Ldap;
using ADToBelterenSync.API.Services.Sync;
using ADToBelterenSync.Domain.Entities.Sync;

namespace ADToBelterenSync.API;

        public class ProgramRunner
        {
            /// <summary>
            /// Process exit codes returned by Run.
            /// </summary>
            private static class Response
            {
                public const int Failure = 1;
                public const int Success = 0;
            }

            private readonly ISynchronizeUsersService _synchronizeUsersService;

            private readonly IProgramLogger _programLogger;
            private readonly IProgramRunLogger _programRunLogger;

            /// <summary>
            /// Read from configuration in SetConfig; it is null if SetConfig was not called or the
            /// key is missing.
            /// </summary>
            private string? _companyCode;
            private ApplicationConfig? _applicationConfig;
            private ADToBelterenSync.Domain.Entities.Ldap.LdapConfig? _ldapConfig;
            private ADToBelterenSync.Domain.Entities.Ldap.LdapTypeConfig? _ldapTypeConfig;

            public ProgramRunner(
                ISynchronizeUsersService synchronizeUsersService,
                IProgramLogger programLogger,
                IProgramRunLogger programRunLogger)
            {
                _synchronizeUsersService = synchronizeUsersService;
                _programLogger = programLogger;
                _programRunLogger = programRunLogger;
            }

            public void SetConfig(DynamicSettings settings)
            {
                var config = ADToBelterenSync.API.Config.Configuration.GetConfiguration();
                _companyCode = config.GetSection("CompanyCode").Value;

                _applicationConfig = settings.ApplicationConfig;
                _ldapConfig = settings.LdapConfig;
                _ldapTypeConfig = settings.LdapTypeConfig;
            }

            public async Task<int> Run(ReplayFileGenerationMode generationMode)
            {
                // Throws before BeginRun, so a missing company code escapes Run as an exception
                // instead of an exit code, and the run logger is neither opened nor disposed.
                ValidateSetup();

                _programRunLogger.BeginRun();
                _programRunLogger.LogInformation("Run started");

                try
                {
                    _programLogger.Info("Starting fetch");
                    var externalUsers = new ExternalUsersModel();

                    // Fetch errors are caught here so both loggers record them and Failure is
                    // returned before any replay file or export is attempted.
                    try
                    {
                        var service = ServiceFactory.GetUserService(_applicationConfig!, _ldapConfig!, _ldapTypeConfig!);
                        externalUsers.Users = service.GetUsers(_programRunLogger);
                        _programLogger.Info($"Found {externalUsers.Users.Count} users to CompanyCode {_companyCode}");
                        _programRunLogger.LogInformation($"Fetched {externalUsers.Users.Count} users");
                    }
                    catch (Exception ex)
                    {
                        _programLogger.Error("Unexpected error: " + ex.Message);
                        _programLogger.Info("Exiting with failure");
                        _programRunLogger.LogError("Run failed due to unexpected error", ex);
                        return Response.Failure;
                    }

                    // Writes the file in GenerateFileAlways and GenerateFileOnly modes. An
                    // exception from the generator reaches the outer catch and yields Failure.
                    GenerateReplayFile(generationMode, externalUsers);

                    if (generationMode == ReplayFileGenerationMode.GenerateFileOnly)
                    {
                        _programRunLogger.LogInformation("Run finished: GenerateFileOnly");
                        return Response.Success;
                    }

                    // An export error rethrown by ExportUsers is caught by the outer catch and
                    // turned into Failure.
                    await ExportUsers(generationMode, externalUsers);

                    _programRunLogger.LogInformation("Run finished successfully");
                    return Response.Success;
                }
                catch (Exception ex)
                {
                    _programRunLogger.LogError("Run failed", ex);
                    return Response.Failure;
                }
                finally
                {
                    // Runs on every return and exception inside the try, so the run log is closed
                    // once per run.
                    _programRunLogger.Dispose();
                }
            }

            private void ValidateSetup()
            {
                if (_companyCode == null)
                {
                    throw new InvalidOperationException("Company code is not set; Run operation may not execute.");
                }
            }

            private void GenerateReplayFile(
                ReplayFileGenerationMode generationMode,
                ExternalUsersModel externalUsers)
            {
                // GenerateFileErrorOnly is left to ExportUsers, which writes the file only when
                // the export throws.
                if (generationMode == ReplayFileGenerationMode.GenerateFileAlways ||
                    generationMode == ReplayFileGenerationMode.GenerateFileOnly)
                {
                    ReplayFileGenerator.GenerateFile(externalUsers);
                    _programLogger.Info("The replay file was generated successfully");
                }
            }

            private async Task ExportUsers(
                ReplayFileGenerationMode generationMode,
                ExternalUsersModel externalUsers)
            {
                _programLogger.Info("Starting export");
                _programLogger.Info($"Attempting to export {externalUsers.Users.Count} users to CompanyCode {_companyCode}");

                // The catch logs the message, writes the replay file in GenerateFileErrorOnly
                // mode, and rethrows so that Run reports Failure.
                try
                {
                    await SynchronizeUsers(externalUsers);
                    // Success here means the sync service accepted the job; the returned job id is
                    // discarded.
                    _programLogger.Info("Export successfully queued");
                    _programLogger.Info("You can find the result of the export in Platform Administration");
                }
                catch(Exception exception)
                {
                    _programLogger.Error(exception.Message);
                    if (generationMode == ReplayFileGenerationMode.GenerateFileErrorOnly)
                    {
                        ReplayFileGenerator.GenerateFile(externalUsers);
                        _programLogger.Info("The replay file was generated because of an error");
                    }

                    throw;
                }
            }

            /// <summary>
            /// The null-forgiving operators rely on SetConfig having assigned these fields.
            /// </summary>
            private async Task<Guid> SynchronizeUsers(ExternalUsersModel externalUsers)
            {
                return await _synchronizeUsersService.SynchronizeUsers(externalUsers, _companyCode!, _ldapTypeConfig!);
            }

            public IProgramLogger GetProgramLogger()
            {
                return _programLogger;
            }
        }
