/*
 * Lists the runnable script packages and runs a chosen one through the deployment service after
 * the user confirms it. Refresh and Execute are commands, and the busy flag is true while either
 * of them is working. Execute is disabled while the main window reports a running deployment. Both
 * load and run failures are caught and shown as notifications, so the commands themselves do not
 * fault.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using Avalonia.Notification;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Selratia.Agent.DesktopApp.Extensions;
using Selratia.Agent.DesktopApp.Services.DeploymentService;

namespace Selratia.Agent.DesktopApp.ViewModels;

/// <summary>
/// The scripts the user may run; each run is confirmed first and carried out by the agent.
/// </summary>
public class AvailableScriptDeploymentsViewModel : ViewModelBase
{
    private readonly IDeploymentService _deploymentService;
    private readonly INotificationMessageManager _notificationManager;

    public AvailableScriptDeploymentsViewModel(IDeploymentService deploymentService,
        INotificationMessageManager notificationManager,
        MainWindowViewModel mainWindowViewModel)
    {
        _deploymentService = deploymentService;
        _notificationManager = notificationManager;

        Refresh = ReactiveCommand.CreateFromTask(Load);
        // The command is disabled while DeploymentRunning is true; the flag is observed on the UI
        // thread because the command's availability feeds the view.
        Execute = ReactiveCommand.CreateFromTask<ScriptPackageVM>(Run,
            mainWindowViewModel.DeploymentRunning.Select(running => !running).ObserveOn(RxApp.MainThreadScheduler));
        // The flag is true while either command is working, e.g. loading false and running true
        // gives true.
        Observable.CombineLatest(Refresh.IsExecuting, Execute.IsExecuting, (loading, running) => loading || running)
            .ToPropertyEx(this, x => x.IsBusy);

        // Loads the list once at construction; the view does not have to trigger the first load.
        Refresh.Execute().Subscribe();
    }

    [ObservableAsProperty]
    public bool IsBusy { get; }

    public ObservableCollection<ScriptPackageVM> ScriptPackages { get; } = new();

    public Interaction<string, bool> Confirm { get; } = new();

    public ReactiveCommand<Unit, Unit> Refresh { get; }

    public ReactiveCommand<ScriptPackageVM, Unit> Execute { get; }

    private async Task Load()
    {
        try
        {
            var result = await _deploymentService.GetAvailableScriptDeployments();
            // Cleared only after the call succeeds, so a failed refresh keeps the old list.
            ScriptPackages.Clear();
            // Several deployments of one package become one entry; e.g. two deployments of package
            // 7 give one item with Id 7, whose name and comment come from the first of them.
            ScriptPackages.AddRange(result.Deployments
                .GroupBy(d => d.Package.Id)
                .Select(g => new ScriptPackageVM { Id = g.Key, Name = g.First().Package.Name, Comment = g.First().Package.Commentary }));
        }
        catch (Exception ex)
        {
            _notificationManager.Error($"Ошибка при получении списка скриптов: {ex.Message}").Queue();
        }
    }

    private async Task Run(ScriptPackageVM script)
    {
        // The view answers the interaction; if the answer is false, nothing is sent to the
        // service.
        if (!await Confirm.Handle($"Выполнить скрипт '{script.Name}'?"))
        {
            return;
        }
        try
        {
            var error = await _deploymentService.Run(script.Id, false);
            // A non-null result is an error text from the service; null means the run was accepted
            // and nothing is shown.
            if (error is not null)
            {
                _notificationManager.Error(error).Queue();
            }
        }
        catch (Exception ex)
        {
            _notificationManager.Error($"При выполнении скрипта '{script.Name}' произошла ошибка. {ex.Message}").Queue();
        }
    }
}
