/*
 * Options class whose Section constant is "OsImage"; DpSchedulerCron defaults to a cron expression
 * that matches every minute.
 */
namespace Selratia.SignalR.Common.Options;

public class OsImageOptions
{
    public const string Section = "OsImage";

    public string DpSchedulerCron { get; set; } = "* * * * *";
}
