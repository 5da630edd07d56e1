/*
 * Lists deployable app packages for a data grid and lets the user refresh, install or uninstall
 * them. Refresh fetches deployments from the deployment service, groups them by package and
 * rebuilds the backing collection that the sorted collection view shows. Install and Uninstall
 * first ask the view through the Confirm interaction, then call the service's Run, and report
 * failures as queued error notifications instead of throwing. Both action commands are disabled
 * while the main window reports a running deployment, and IsBusy is true while any of the three
 * commands executes. On activation it listens for detection-status messages and starts a refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Collections;
using Avalonia.Notification;
using Selratia.Agent.Domain.Contracts.ClientCommunication;
using Selratia.Agent.Domain.Enums;
using Selratia.Agent.DesktopApp.Extensions;
using Selratia.Agent.DesktopApp.Services.DeploymentService;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Selratia.Agent.DesktopApp.ViewModels;

public class AvailableAppDeploymentsViewModel : ViewModelBase, IActivatableViewModel
{
    private readonly IDeploymentService _deploymentService;
    private readonly INotificationMessageManager _notificationManager;
    private readonly MainWindowViewModel _mainWindowViewModel;
    private readonly CancellationTokenSource _cts = new CancellationTokenSource();
    private readonly ObservableCollection<AppPackageVM> _deploymentSource;
    /// <summary>
    /// The view must register a handler before Install or Uninstall runs, because ReactiveUI throws
    /// UnhandledInteractionException when Handle finds none, and that call sits outside the try
    /// blocks.
    /// </summary>
    private readonly Interaction<string, bool> _confirm;
    
    public AvailableAppDeploymentsViewModel(IDeploymentService deploymentService, 
        INotificationMessageManager notificationManager,
        MainWindowViewModel mainWindowViewModel)
    {
        _deploymentService = deploymentService;
        _notificationManager = notificationManager;
        _mainWindowViewModel = mainWindowViewModel;
                                    
        RefreshCommand = ReactiveCommand.CreateFromTask(Refresh);
        
        // A command can run only after DeploymentRunning has emitted false. Marshalling to the
        // main thread keeps CanExecute updates on the UI thread that binds to them.
        var isEnabled = _mainWindowViewModel.DeploymentRunning
            .Select(v => v == false)
            .ObserveOn(RxApp.MainThreadScheduler);
        
        InstallCommand = ReactiveCommand.CreateFromTask<AppPackageVM>(Install, isEnabled);
        UninstallCommand = ReactiveCommand.CreateFromTask<AppPackageVM>(Uninstall, isEnabled);

        // Goes true when any one command starts and back to false only when all three have
        // finished.
        Observable.CombineLatest(RefreshCommand.IsExecuting,
                InstallCommand.IsExecuting,
                UninstallCommand.IsExecuting,
                (refreshing, installing, uninstalling) => refreshing || installing || uninstalling)
            .ToPropertyEx(this, x => x.IsBusy);

        _confirm = new Interaction<string, bool>();

        _deploymentSource = new ObservableCollection<AppPackageVM>();
        // The view wraps the collection, so the grid follows Clear and AddRange without being
        // rebuilt. Rows sort by AppName, and AppVersion breaks ties between equal names.
        CollectionView = new DataGridCollectionView(_deploymentSource);
        CollectionView.SortDescriptions.Add(DataGridSortDescription.FromPath(nameof(AppPackageVM.AppName)));
        CollectionView.SortDescriptions.Add(DataGridSortDescription.FromPath(nameof(AppPackageVM.AppVersion)));

        Activator = new ViewModelActivator();

        this.WhenActivated(disposables =>
        {
            // The contract is the message type's name, and Cast expects every message under it to
            // be a PackageDetectionStatusChangeMessage.
            MessageBus.Current.Listen<Message>(MessageType.PackageDetectionStatusChange.ToString())
                .Cast<PackageDetectionStatusChangeMessage>()
                .Subscribe(m =>
                {
                    // Messages for ids that are not in the current list are ignored.
                    var package = _deploymentSource.FirstOrDefault(p => p.Id == m.Id);

                    if (package is not null)
                    {
                        package.State = m.DetectionStatus.Value;
                    }
                })
                .DisposeWith(disposables);
            
            // Execute is cold, so Subscribe is what actually starts the refresh. Refresh catches
            // its own errors.
            RefreshCommand.Execute().Subscribe();

            // This runs on deactivation. It cancels the token source; both action commands stay
            // usable for the next activation.
            System.Reactive.Disposables.Disposable.Create(() =>
            {
                _cts.Cancel();
            }).DisposeWith(disposables);
        });
    }
    
    [ObservableAsProperty]
    public bool IsBusy { get; }

    public ViewModelActivator Activator { get; }

    public Interaction<string, bool> Confirm => _confirm;
    
    public DataGridCollectionView CollectionView { get; }
    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<AppPackageVM, Unit> InstallCommand { get; }
    public ReactiveCommand<AppPackageVM, Unit> UninstallCommand { get; }

    private async Task Refresh()
    {
        try
        {
            // The list is cleared only after this await succeeds, so a failed fetch leaves the
            // previous rows on screen.
            var result = await _deploymentService.GetAvailableAppDeployments();

            _deploymentSource.Clear();

            // The query is lazy and runs when AddRange enumerates it. Deployments merge into one
            // row only when their Package values compare equal. A group with deployments
            // {Unavailable, Install} and {Unavailable, Uninstall} allows both actions, and so does
            // a single {Available, Uninstall} deployment.
            var vms = result.Deployments
                .GroupBy(d => d.Package)
                .Select(gr => new AppPackageVM
                {   
                    Id = gr.Key.Id,
                    AppName = gr.Key.AppName,
                    AppVersion = gr.Key.AppVersion,
                    AppVendor = gr.Key.AppVendor,
                    State = gr.Key.DetectionStatus.Value,
                    AllowInstall = gr.Any(d => d.Availability == DeploymentAvailability.Available
                                               || d.Action is DeploymentAction.Install),
                    AllowUninstall = gr.Any(d => d.Availability == DeploymentAvailability.Available 
                                                || d.Action is DeploymentAction.Uninstall)
                });
                
            _deploymentSource.AddRange(vms);
        }
        catch (Exception ex)
        {
            _notificationManager.Error($"Ошибка при получении списка разверток: {ex.Message}").Queue();
        }
    }

    /// <summary>
    /// If the user declines, nothing is called and no notification appears.
    /// </summary>
    private async Task Install(AppPackageVM package)
    {
        var confirmed = await _confirm.Handle($"Установить приложение '{package.AppName} {package.AppVersion}'?");

        if (confirmed)
        {
            try
            {
                // The flag false asks Run to install. A non-null result is an error text from the
                // service, shown as is.
                var error = await _deploymentService.Run(package.Id, false);

                if (error is not null)
                {
                    _notificationManager.Error(error).Queue();
                }
            }
            catch (Exception ex)
            {
                var message = $"При установке приложения '{package.AppName} {package.AppVersion}' произошла ошибка.";

                // Only an Unavailable gRPC status adds the note that the agent service cannot be
                // reached. Other exceptions get the generic message.
                if (ex is Grpc.Core.RpcException { StatusCode: Grpc.Core.StatusCode.Unavailable })
                {
                    message += " Сервис агента недоступен.";
                }
                
                _notificationManager.Error(message).Queue();
            }
        }
    }

    /// <summary>
    /// Mirrors Install, with its own prompt and messages and true passed to Run to uninstall.
    /// </summary>
    private async Task Uninstall(AppPackageVM package)
    {
        var confirmed = await _confirm.Handle($"Удалить приложение '{package.AppName} {package.AppVersion}'?");

        if (confirmed)
        {
            try
            {
                var error = await _deploymentService.Run(package.Id, true);

                if (error is not null)
                {
                    _notificationManager.Error(error).Queue();
                }
            }
            catch (Exception ex)
            {
                var message = $"При удалении приложения '{package.AppName} {package.AppVersion}' произошла ошибка.";

                if (ex is Grpc.Core.RpcException { StatusCode: Grpc.Core.StatusCode.Unavailable })
                {
                    message += " Сервис агента недоступен.";
                }
                
                _notificationManager.Error(message).Queue();
            }
        }
    }
}
