/*
 * A WPF window for editing the sync settings, testing the LDAP and Belteren connections, mapping
 * LDAP groups to Belteren groups and running the sync. `_dynamicSettings` is a set of get/set
 * properties bound straight to the window's controls, so it always reflects what is on screen.
 * `_activeSettings` holds the settings loaded from `ADToBelterenSync.exe.config`. The window
 * observes `_activeSettings`, and `Update` copies its values into the controls; Save and Reset
 * move values between the two. Group lists load in the background at startup or on load and are
 * reloaded by buttons. The run and the mapping test read the control-backed settings and report
 * into labels and the log text box.
 */
using AppConfigGUI.Configurations.ConfigFileSettings;
using AppConfigGUI.Configurations.LdapSettings;
using AppConfigGUI.Configurations.Belteren;
using AppConfigGUI.Core.Exceptions;
using AppConfigGUI.Core.Patterns;
using AppConfigGUI.Views;
using ADToBelterenSync.API;
using ADToBelterenSync.API.Config;
using ADToBelterenSync.API.Configurations;
using ADToBelterenSync.API.Logging;
using ADToBelterenSync.Domain;
using ADToBelterenSync.Domain.Entities;
using ADToBelterenSync.Domain.Entities.Ldap;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace AppConfigGUI;

public partial class MainWindow : Window, IObserver
{
    private const string LdapPrefix = "LDAP://";
    /// <summary>
    /// Settings read from the config file. `Save` writes them, and `ButtonResetClick` copies them
    /// back into the controls through `Update`.
    /// </summary>
    private readonly ActiveSettings _activeSettings;
    /// <summary>
    /// Each property reads and writes a control directly, so it holds no copy of its own. Every
    /// handler that reads it sees what is currently on screen.
    /// </summary>
    private readonly DynamicSettings _dynamicSettings;
    private readonly BelterenFacade _belterenFacade;
    private readonly AdFacade _adFacade;
    /// <summary>
    /// Assigned at the end of the constructor by `InitProgramRunner`.
    /// </summary>
    private ADToBelterenSync.API.ProgramRunner _programRunner = null!;

    public MainWindow()
    {
        // Cleared by `FillAdGroups`, which `OnWindowLoaded` schedules once the window has loaded.
        Mouse.OverrideCursor = Cursors.Wait;

        // Scoped services resolved from the root provider live as long as the provider, so the
        // window uses one `BelterenFacade` for its whole lifetime.
        var serviceProvider = ServiceCollectionExtensions.ConfigureServices()
            .AddScoped<IProgramLogger, ProgramListLogger>()
            .AddScoped<BelterenFacade>()
            .BuildServiceProvider();

        // Must come first: `FillReplayMode` and `CreateDynamicSettings` reference the controls
        // this call creates.
        InitializeComponent();
        this.Style = (Style)FindResource(typeof(Window));

        var version = Configuration.GetConfiguration().GetValue<string>("Version");
        LblVersion.Content = $"Sync application version {version}";

        // The replay list must hold its items before its property is bound and before
        // `NotifyObservers` pushes the saved mode into it.
        FillReplayMode();
        _dynamicSettings = CreateDynamicSettings();
        _activeSettings = new ActiveSettings(new ConfigurationFactory().Create("ADToBelterenSync.exe.config"));
        // `_dynamicSettings` must already be assigned here, because `NotifyObservers` calls
        // `Update`, which writes through it. That call fills the controls with the loaded values.
        _activeSettings.AddObserver(this);
        _activeSettings.NotifyObservers();

        _belterenFacade = serviceProvider.GetService<BelterenFacade>()!;

        _adFacade = new AdFacade(_dynamicSettings);
        // Runs on the thread pool, so the constructor does not wait. `FillBelterenGroups` marshals
        // its control updates to the UI thread and reports failure in `LblBelterenOk`; the
        // returned bool is discarded.
        Task.Run(FillBelterenGroups);

        InitProgramRunner(serviceProvider);
    }

    private void FillReplayMode()
    {
        LstReplayMode.ItemsSource = new List<string>()
        {
            ReplayFileGenerationMode.DynamicGeneration.ToString(),
            ReplayFileGenerationMode.ReplayUnchanged.ToString(),
            ReplayFileGenerationMode.ReplayIfChanged.ToString(),
            ReplayFileGenerationMode.ReplayOnly.ToString()
        };
        // Defaults to the first mode, `DynamicGeneration`, until the loaded settings replace it.
        LstReplayMode.SelectedIndex = 0;
    }

    private DynamicSettings CreateDynamicSettings()
    {
        // Binds each setting to one control. `LdapQueryType` couples two radio buttons with the
        // strings `adLDAP` and `openLDAP`. `Groups` gets custom accessors over three parallel list
        // boxes.
        return new DynamicSettings
        {
            ClientKey = SuperPropertyFactory.CreateSuperProperty(TxtClientKey),
            LdapPath = SuperPropertyFactory.CreateSuperProperty(TxtLdapPath, LdapPrefix),
            LdapPassword = SuperPropertyFactory.CreateSuperProperty(PwdLdapPassword),
            LdapUser = SuperPropertyFactory.CreateSuperProperty(TxtLdapUser),
            LdapUseSecureAuthentication = SuperPropertyFactory.CreateSuperProperty(CbLdapUseSecureAuthentication),
            DefaultDepartment = SuperPropertyFactory.CreateSuperProperty(TxtDepartment),
            IgnoreLdapDepartment = SuperPropertyFactory.CreateSuperProperty(CbIgnoreLdapDepartment),
            UseLdapQuery = SuperPropertyFactory.CreateSuperProperty(CbUseLdapQuery),
            LdapQueryType = SuperPropertyFactory.CreateSuperProperty(RdbAdLdap, RdbOpenLdap, "adLDAP", "openLDAP"),

            GroupObjectClass = SuperPropertyFactory.CreateSuperProperty(TxtGroupObjectClass),
            GroupNameProperty = SuperPropertyFactory.CreateSuperProperty(TxtGroupNameProperty),

            UserObjectClass = SuperPropertyFactory.CreateSuperProperty(TxtUserObjectClass),
            UserNameProperty = SuperPropertyFactory.CreateSuperProperty(TxtUserNameProperty),
            FirstNameProperty = SuperPropertyFactory.CreateSuperProperty(TxtFirstNameProperty),
            PreLastNameProperty = SuperPropertyFactory.CreateSuperProperty(TxtPreLastNameProperty),
            LastNameProperty = SuperPropertyFactory.CreateSuperProperty(TxtLastNameProperty),
            EmailProperty = SuperPropertyFactory.CreateSuperProperty(TxtEmailProperty),
            DepartmentProperty = SuperPropertyFactory.CreateSuperProperty(TxtDepartmentProperty),
            ExtraGroupProperty = SuperPropertyFactory.CreateSuperProperty(LstExtraDefaultGroupProperty),
            ExtraDepartmentProperty = SuperPropertyFactory.CreateSuperProperty(TxtExtraDefaultGroupDepartmentProperty),

            Groups = new SuperProperty<IList<KeyValuePair<string, string>>>
            {
                Get = GetSelectedGroups,
                Set = SetSelectedGroups
            },

            ReplayFileGeneration = SuperPropertyFactory.CreateSuperProperty(LstReplayMode)
        };
    }

    /// <summary>
    /// The three list boxes are parallel: row i of each belongs to one mapping. Each result pair is
    /// keyed by the LDAP group, with a `GroupMapping` value built from the Belteren group and
    /// department. The lists must have equal counts: a shorter Belteren or department list throws
    /// `ArgumentOutOfRangeException`, and surplus rows there are ignored.
    /// </summary>
    private IList<KeyValuePair<string, string>> GetSelectedGroups()
    {
        var groupsFromAd = LstAdGroups.Items.Cast<string>().ToList();
        var groups = LstBelterenGroups.Items.Cast<string>().ToList();
        var departments = LstBelterenGroupDepartments.Items.Cast<string>().ToList();

        return groupsFromAd
            .Select((t, i) => new KeyValuePair<string, string>(
                t, new GroupMapping(groups[i], departments[i]).Value))
            .ToList();
    }

    /// <summary>
    /// Inverse of `GetSelectedGroups`. Each value is split through `GroupMapping` into group and
    /// department, and all three `ItemsSource`s are replaced together so the rows stay aligned.
    /// Empty input clears all three lists.
    /// </summary>
    private void SetSelectedGroups(IEnumerable<KeyValuePair<string, string>> keyValuePairs)
    {
        var groupsFromAd = new List<string>();
        var groups = new List<string>();
        var departments = new List<string>();
        foreach (var pair in keyValuePairs)
        {
            groupsFromAd.Add(pair.Key);
            var groupMapping = new GroupMapping(pair.Value);
            groups.Add(groupMapping.Group);
            departments.Add(groupMapping.Department);
        }

        LstAdGroups.ItemsSource = groupsFromAd;
        LstBelterenGroups.ItemsSource = groups;
        LstBelterenGroupDepartments.ItemsSource = departments;
    }

    /// <summary>
    /// Validates first. On failure it returns false and leaves the lists untouched; the validator
    /// has already written the error into the label. On success the combo box gets the group ids,
    /// and the extra-group list gets the same ids with a leading empty entry for "none". For
    /// example, ids A and B become "", A, B.
    /// </summary>
    private async Task<bool> FillBelterenGroups()
    {
        var loadingSuccessful = false;
        if (await HandleBelterenConnectionValidation())
        {
            var groupIds = await _belterenFacade.GetGroupIds();
            // This method also runs on the thread pool, so control access is marshalled. `Invoke`
            // is synchronous, so `loadingSuccessful` is set before the return statement reads it.
            Dispatcher?.Invoke(() =>
            {
                CbBelterenGroups.ItemsSource = groupIds;
                CbBelterenGroups.SelectedIndex = 0;

                // The list constructor copies, so inserting the empty entry does not change the
                // list shown in `CbBelterenGroups`.
                var belterenGroupIdsForExtraGroupsIds = new List<string>(groupIds);
                belterenGroupIdsForExtraGroupsIds.Insert(0, "");
                LstExtraDefaultGroupProperty.ItemsSource = belterenGroupIdsForExtraGroupsIds;

                LblBelterenOk.Content = "OK " + ProgramListLogger.FormattedTimestamp();
                loadingSuccessful = true;
            });
        }
        return loadingSuccessful;
    }

    /// <summary>
    /// Turns any exception into a false result and writes the formatted message into both the label
    /// and its tooltip. The message is marshalled to the UI thread because this is also called from
    /// the thread pool.
    /// </summary>
    private async Task<bool> HandleBelterenConnectionValidation()
    {
        try
        {
            await _belterenFacade.ValidateConnection();
            return true;
        }
        catch (Exception exception)
        {
            Dispatcher?.Invoke(() =>
            {
                var exceptionMessage = ExceptionMessageFormatter.GetMessage(exception);
                LblBelterenOk.Content = exceptionMessage;
                LblBelterenOk.ToolTip = exceptionMessage;
            });

            return false;
        }
    }

    private void InitProgramRunner(ServiceProvider serviceProvider)
    {
        _programRunner = serviceProvider.GetService<ADToBelterenSync.API.ProgramRunner>()!;
    }

    private void OnWindowLoaded(object? sender, RoutedEventArgs e)
    {
        SetVisibilityInAdvancedTab();
        // `ContextIdle` delays the directory lookup until the window has finished loading and
        // rendering.
        Dispatcher?.BeginInvoke(LoadAdGroups, System.Windows.Threading.DispatcherPriority.ContextIdle);
    }

    private void LoadAdGroups()
    {
        FillAdGroups();
    }

    private async void ButtonTestBelterenClick(object sender, RoutedEventArgs e)
    {
        Mouse.OverrideCursor = Cursors.Wait;
        BtnTestBelteren.IsEnabled = false;
        LblBelterenOk.Content = "Testing Belteren connection...";

        // On failure the validator has already written the error into the label, so only the
        // success text is set here.
        if (await HandleBelterenConnectionValidation())
        {
            LblBelterenOk.Content = "OK " + ProgramListLogger.FormattedTimestamp();
        }

        BtnTestBelteren.IsEnabled = true;
        Mouse.OverrideCursor = null;
    }

    private async void ButtonReloadBelterenGroupsClick(object sender, RoutedEventArgs e)
    {
        Mouse.OverrideCursor = Cursors.Wait;
        var reloadSuccessful = false;

        BtnReloadBelterenGroups.IsEnabled = false;
        LblReloadBelterenGroupsOk.Content = "Reloading Belteren groups... This might take a while if you have many groups.";

        // `Invoke` with an async lambda returns the lambda's Task, which is awaited, so the button
        // stays disabled until the reload ends. An exception only fills the tooltip; the content
        // then shows `Reload failed`.
        await Dispatcher.Invoke(async () =>
        {
            try
            {
                reloadSuccessful = await FillBelterenGroups();
            }
            catch (Exception exception)
            {
                LblReloadBelterenGroupsOk.ToolTip = ExceptionMessageFormatter.GetMessage(exception);
            }
            LblReloadBelterenGroupsOk.Content = reloadSuccessful
                ? "Groups reloaded at " + ProgramListLogger.FormattedTimestamp()
                : "Reload failed";
        }, System.Windows.Threading.DispatcherPriority.Render);

        BtnReloadBelterenGroups.IsEnabled = true;
        Mouse.OverrideCursor = null;
    }

    private void ButtonTestAdClick(object sender, RoutedEventArgs e)
    {
        Mouse.OverrideCursor = Cursors.Wait;
        BtnTestAd.IsEnabled = false;
        LblAdOk.Content = "Testing LDAP connection...";

        // Runs synchronously on the UI thread. Unlike `FillAdGroups`, it leaves the combo box
        // selection unset and does not clear `LblGroupsLoading`.
        Dispatcher?.Invoke(() =>
        {
            try
            {
                _adFacade.ValidateConnection();
                CbAdGroups.ItemsSource = _adFacade.GetGroupNames();
                LblAdOk.Content = "OK " + ProgramListLogger.FormattedTimestamp();
            }
            catch (Exception exception)
            {
                var exceptionMessage = ExceptionMessageFormatter.GetMessage(exception);
                LblAdOk.Content = exceptionMessage;
                LblAdOk.ToolTip = exceptionMessage;
            }
        }, System.Windows.Threading.DispatcherPriority.Render);

        BtnTestAd.IsEnabled = true;
        Mouse.OverrideCursor = null;
    }

    private void ButtonReloadAdGroupsClick(object sender, RoutedEventArgs e)
    {
        Mouse.OverrideCursor = Cursors.Wait;
        var reloadSuccessful = false;

        BtnReloadAdGroups.IsEnabled = false;
        LblReloadAdGroupsOk.Content = "Reloading LDAP groups... This might take a while if you have many groups.";

        // `FillAdGroups` catches its own exceptions and returns false. It also clears
        // `LblGroupsLoading` and the wait cursor.
        Dispatcher?.Invoke(() =>
        {
            reloadSuccessful = FillAdGroups();
        }, System.Windows.Threading.DispatcherPriority.Render);

        LblReloadAdGroupsOk.Content = reloadSuccessful
            ? "Groups reloaded at " + ProgramListLogger.FormattedTimestamp()
            : "Reload failed";

        BtnReloadAdGroups.IsEnabled = true;
        Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// Shared by window load and the reload button. Returns true only when validation and the group
    /// fetch both succeed; on failure the previous group list stays. The cursor and loading label
    /// are cleared in both cases, and `?? ""` keeps the label text non-null.
    /// </summary>
    private bool FillAdGroups()
    {
        var success = false;
        try
        {
            _adFacade.ValidateConnection();
            CbAdGroups.ItemsSource = _adFacade.GetGroupNames();
            CbAdGroups.SelectedIndex = 0;
            LblAdOk.Content = "OK " + ProgramListLogger.FormattedTimestamp();
            success = true;
        }
        catch (Exception exception)
        {
            var exceptionMessage = ExceptionMessageFormatter.GetMessage(exception) ?? "";
            LblAdOk.Content = exceptionMessage;
            LblAdOk.ToolTip = exceptionMessage;
        }

        LblGroupsLoading.Content = "";
        Mouse.OverrideCursor = null;

        return success;
    }

    /// <summary>
    /// `Update` copies the control values into the active settings before `Save` writes them. Only
    /// `XmlException` is caught and shown in `LblMessage`.
    /// </summary>
    private void ButtonSaveClick(object sender, RoutedEventArgs e)
    {
        Mouse.OverrideCursor = Cursors.Wait;
        BtnSave.IsEnabled = false;

        try
        {
            Dispatcher?.Invoke(() =>
            {
                _activeSettings.Update(_dynamicSettings);
                _activeSettings.Save();
            }, System.Windows.Threading.DispatcherPriority.Render);

            LblMessage.Content = "Successfully saved at " + ProgramListLogger.FormattedTimestamp();
        }
        catch (System.Xml.XmlException ex)
        {
            LblMessage.Content = "Failed to save: " + ex.Message;
        }

        BtnSave.IsEnabled = true;
        Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// Does nothing without an LDAP group selection. With no Belteren group chosen, the LDAP group
    /// maps to its own name. A true result from `AddGroup` is reported as a duplicate.
    /// </summary>
    private void ButtonAddClick(object sender, RoutedEventArgs e)
    {
        var selectedAdGroup = (string?)CbAdGroups.SelectedValue;
        if (selectedAdGroup == null) return;

        var selectedBelterenGroup = (string?)CbBelterenGroups.SelectedValue;

        bool groupAlreadyExists;
        if (string.IsNullOrEmpty(selectedBelterenGroup))
        {
            groupAlreadyExists = _dynamicSettings.AddGroup(selectedAdGroup, selectedAdGroup);
        }
        else
        {
            // Whitespace-only text is ignored. For example, Belteren group G1 with department
            // North gives `G1;North`, while a blank department gives `G1`.
            if (!string.IsNullOrWhiteSpace(TxtBelterenGroupDepartment.Text))
                selectedBelterenGroup += ";" + TxtBelterenGroupDepartment.Text;
            groupAlreadyExists = _dynamicSettings.AddGroup(selectedAdGroup, selectedBelterenGroup);
        }

        LblGroupsMessage.Content = groupAlreadyExists ? "The selected AD group is already added" : "";
    }

    private void ButtonRemoveClick(object sender, RoutedEventArgs e)
    {
        // `ToList` takes a snapshot, so the loop does not depend on `SelectedItems` staying
        // unchanged while groups are removed.
        foreach (var selectedItem in LstAdGroups.SelectedItems.Cast<string>().ToList())
        {
            _dynamicSettings.RemoveGroup(selectedItem);
        }
    }

    private void ButtonMoveUpClick(object sender, RoutedEventArgs e)
    {
        var selectedIndexes = SelectedKeysOrderedByIndex();
        if (selectedIndexes.Count == 0) return;
        // The list is treated as ascending by index, so its first entry is the topmost selected
        // row.
        var firstSelected = selectedIndexes[0];
        // The block moves only when the topmost row is below row 0, moving upper rows first so the
        // spacing is kept. For example, rows 2 and 4 become 1 and 3; if row 0 is selected, nothing
        // moves.
        if (firstSelected.Value > 0)
        {
            foreach (var selected in selectedIndexes)
            {
                _dynamicSettings.MoveUpGroup(selected.Key);
            }
        }
    }

    private void ButtonMoveDownClick(object sender, RoutedEventArgs e)
    {
        var selectedIndexes = SelectedKeysOrderedByIndex();
        if (selectedIndexes.Count == 0) return;
        // After reversing, the bottom row comes first and is moved first. For example, with last
        // index 5 and rows 3 and 5 selected, nothing moves because the bottom row is already last.
        selectedIndexes.Reverse();
        var firstSelected = selectedIndexes[0];
        if (firstSelected.Value < _dynamicSettings.IndexOfLastGroup())
        {
            foreach (var selected in selectedIndexes)
            {
                _dynamicSettings.MoveDownGroup(selected.Key);
            }
        }
    }

    /// <summary>
    /// Opens one modal dialog per selected group, in index order. `GetValueOrDefault` treats a null
    /// result, such as closing without a choice, as cancel. Only the department of the group is
    /// updated.
    /// </summary>
    private void ButtonEditClick(object sender, RoutedEventArgs e)
    {
        var selectedIndexes = SelectedKeysOrderedByIndex();
        foreach (var selectedItem in selectedIndexes)
        {
            var window = new EditDepartmentDialog
            {
                Owner = this
            };

            window.SetSelectedGroup(_dynamicSettings.GetGroup(selectedItem.Key));
            var result = window.ShowDialog();
            if (result.GetValueOrDefault())
            {
                var belterenGroupDepartment = window.TxtSelectedGroupDepartment.Text;
                _dynamicSettings.UpdateDepartmentInGroup(selectedItem.Key, belterenGroupDepartment);
            }
        }
    }

    private List<KeyValuePair<string, int>> SelectedKeysOrderedByIndex()
    {
        var selectedItems = LstAdGroups.SelectedItems.Cast<string>().ToList();
        return _dynamicSettings.IndexesOfGroups(selectedItems);
    }

    private void CheckBoxUseLdapQueryClick(object sender, RoutedEventArgs e)
    {
        // `Click` is raised only by user action, which is why `ButtonResetClick` calls this method
        // itself.
        SetVisibilityInAdvancedTab();
    }

    private void ButtonQuitClick(object sender, RoutedEventArgs e)
    {
        BtnQuit.IsEnabled = false;
        Dispatcher?.Invoke(() => Application.Current.Shutdown(),
            System.Windows.Threading.DispatcherPriority.Render);
    }

    private void ButtonResetClick(object sender, RoutedEventArgs e)
    {
        Mouse.OverrideCursor = Cursors.Wait;
        BtnReset.IsEnabled = false;

        // Discards unsaved edits by copying `_activeSettings.DynamicSettings` back into the
        // controls.
        Dispatcher?.Invoke(() => Update(_activeSettings), System.Windows.Threading.DispatcherPriority.Render);
        LblMessage.Content = "Successfully reset at " + ProgramListLogger.FormattedTimestamp();

        BtnReset.IsEnabled = true;
        // Needed because changing the check box in code does not raise
        // `CheckBoxUseLdapQueryClick`.
        SetVisibilityInAdvancedTab();
        Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// Observer callback. It ignores its argument and always reads `_activeSettings`, the only
    /// observable this window registers with.
    /// </summary>
    public void Update(IObservable observable)
    {
        _dynamicSettings.Update(_activeSettings.DynamicSettings);
    }

    private async void ButtonExecuteClick(object sender, RoutedEventArgs e)
    {
        BtnRun.IsEnabled = false;
        LblRunning.Content = "Running...";

        // The Task returned by `Invoke` is awaited, so the button stays disabled for the whole
        // run. Errors are appended to the log under a heading. The cursor is reset in the catch
        // block because `Run` skips its own reset when it throws.
        await Dispatcher.Invoke(async () =>
        {
            try
            {
                await Run();
            }
            catch (Exception exception)
            {
                var exceptionMessage = "Configuration error \n\n"
                                      + ExceptionMessageFormatter.GetMessage(exception) + "\n\n";
                TxtLogResult.Text += exceptionMessage;
                Mouse.OverrideCursor = null;
            }
        }, System.Windows.Threading.DispatcherPriority.Render);

        LblRunning.Content = "";
        BtnRun.IsEnabled = true;
    }

    /// <summary>
    /// Hands the control-backed settings to the runner, not `_activeSettings`, so edits apply to
    /// the run without saving. The logger's flushed lines are joined by newlines and appended after
    /// the earlier output.
    /// </summary>
    private async Task Run()
    {
        Mouse.OverrideCursor = Cursors.Wait;

        _programRunner.SetConfig(_dynamicSettings);
        await _programRunner.Run(_dynamicSettings.ReplayFileGenerationMode);
        var programLogger = _programRunner.GetProgramLogger();

        var output = string.Join("\n", programLogger.Flush());
        TxtLogResult.Text += output + "\n\n";

        Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// Both connections are validated first, and any failure lands in the catch block.
    /// `GetDepartmentNames` overwrites the label, so the status text below is appended after its
    /// user count or its empty-default warning.
    /// </summary>
    private async void ButtonTestMappingClick(object sender, RoutedEventArgs e)
    {
        Mouse.OverrideCursor = Cursors.Wait;
        BtnTestMapping.IsEnabled = false;

        LblTestMappingOk.Content = "Testing mapping...";

        try
        {
            await _belterenFacade.ValidateConnection();
            _adFacade.ValidateConnection();
            var departmentNames = GetDepartmentNames();
            var (invalidDepartments, ambiguousDepartments) = await _belterenFacade.CheckForInvalidDepartments(departmentNames);
            LstMissingDepartments.ItemsSource = invalidDepartments;
            LstAmbiguousDepartments.ItemsSource = ambiguousDepartments;

            if (invalidDepartments.Any() && ambiguousDepartments.Any())
            {
                LblTestMappingOk.Content +=
                    "Missing departments should be defined in Belteren.\n\nAmbiguous departments: these department names match more than one department in Belteren.";
            }
            else if (invalidDepartments.Any())
            {
                LblTestMappingOk.Content +=
                    "Missing departments should be defined in Belteren.";
            }
            else if (ambiguousDepartments.Any())
            {
                LblTestMappingOk.Content +=
                    "Ambiguous departments found. These department names match more than one department in Belteren.";
            }
            else
            {
                LblTestMappingOk.Content += "OK " + ProgramListLogger.FormattedTimestamp() + "\n\n";
            }
        }
        catch (Exception exception)
        {
            var exceptionMessage = "Configuration error\n\n" + ExceptionMessageFormatter.GetMessage(exception);
            LblTestMappingOk.Content = exceptionMessage;
            LblTestMappingOk.ToolTip = exceptionMessage;
        }

        BtnTestMapping.IsEnabled = true;
        Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// Builds a deduplicated list. It starts with the default department, then adds LDAP user
    /// departments unless ignored, the extra department when an extra group is set, and non-blank
    /// departments from group mappings. For example, default Sales, users in HR and Sales, and a
    /// mapping department IT give Sales, HR, IT. `Distinct` keeps first occurrences and compares
    /// case-sensitively.
    /// </summary>
    private List<string> GetDepartmentNames()
    {
        var defaultDepartment = _dynamicSettings.DefaultDepartment.Get();
        // The default is always included, even when it is empty.
        var departmentNames = new List<string> { defaultDepartment };

        if (_dynamicSettings.IgnoreLdapDepartment.Get())
        {
            LblTestMappingOk.Content = "";

            if (string.IsNullOrEmpty(defaultDepartment))
            {
                LblTestMappingOk.Content = "Empty default department \n\n";
            }
        }
        else
        {
            var adUsers = _adFacade.GetAdUsers();
            LblTestMappingOk.Content = "Found " + adUsers.Count + " users\n\n";
            departmentNames.AddRange(adUsers.Select(u => u.Department).Distinct().ToList());
        }

        // Read from `ApplicationConfig`, not from the control-bound properties.
        var extraDefaultGroupProperty = _dynamicSettings.ApplicationConfig.ExtraDefaultGroupProperty;
        var extraDefaultGroupDepartmentProperty = _dynamicSettings.ApplicationConfig.ExtraDefaultGroupDepartmentProperty;
        if (!string.IsNullOrWhiteSpace(extraDefaultGroupProperty))
        {
            departmentNames.Add(extraDefaultGroupDepartmentProperty);
        }

        departmentNames.AddRange(_dynamicSettings.Groups.Get()
            .Select(x => new GroupMapping(x.Value).Department)
            .Where(x => !string.IsNullOrWhiteSpace(x)));

        var display = departmentNames.Distinct().ToList();
        LstDepartments.ItemsSource = display;
        return display;
    }

    private void SetVisibilityInAdvancedTab()
    {
        // `IsChecked` is read with `.Value`, so the check box must be true or false here.
        // `Collapsed` removes the controls from the layout rather than leaving blank space.
        if (CbUseLdapQuery.IsChecked!.Value)
        {
            LblOpenLdap.Visibility = Visibility.Visible;
            RdbAdLdap.Visibility = Visibility.Visible;
            RdbOpenLdap.Visibility = Visibility.Visible;

            LblUserObjectClass.Visibility = Visibility.Visible;
            TxtUserObjectClass.Visibility = Visibility.Visible;

            LblGroupObjectClass.Visibility = Visibility.Visible;
            TxtGroupObjectClass.Visibility = Visibility.Visible;

            LblFirstName.Visibility = Visibility.Visible;
            TxtFirstNameProperty.Visibility = Visibility.Visible;
            
            LblPreLastNameProperty.Visibility = Visibility.Visible;
            TxtPreLastNameProperty.Visibility = Visibility.Visible;
            
            LblLastName.Visibility = Visibility.Visible;
            TxtLastNameProperty.Visibility = Visibility.Visible;

            LbEmail.Visibility = Visibility.Visible;
            TxtEmailProperty.Visibility = Visibility.Visible;

            LblUserName.Visibility = Visibility.Visible;
            TxtUserNameProperty.Visibility = Visibility.Visible;

            LblGroupName.Visibility = Visibility.Visible;
            TxtGroupNameProperty.Visibility = Visibility.Visible;
        }
        else
        {
            LblOpenLdap.Visibility = Visibility.Collapsed;
            RdbAdLdap.Visibility = Visibility.Collapsed;
            RdbOpenLdap.Visibility = Visibility.Collapsed;

            LblUserObjectClass.Visibility = Visibility.Collapsed;
            TxtUserObjectClass.Visibility = Visibility.Collapsed;
            
            LblGroupObjectClass.Visibility = Visibility.Collapsed;
            TxtGroupObjectClass.Visibility = Visibility.Collapsed;
            
            LblFirstName.Visibility = Visibility.Collapsed;
            TxtFirstNameProperty.Visibility = Visibility.Collapsed;

            LblPreLastNameProperty.Visibility = Visibility.Collapsed;
            TxtPreLastNameProperty.Visibility = Visibility.Collapsed;

            LblLastName.Visibility = Visibility.Collapsed;
            TxtLastNameProperty.Visibility = Visibility.Collapsed;

            LbEmail.Visibility = Visibility.Collapsed;
            TxtEmailProperty.Visibility = Visibility.Collapsed;

            LblUserName.Visibility = Visibility.Collapsed;
            TxtUserNameProperty.Visibility = Visibility.Collapsed;

            LblGroupName.Visibility = Visibility.Collapsed;
            TxtGroupNameProperty.Visibility = Visibility.Collapsed;
        }
    }
}
