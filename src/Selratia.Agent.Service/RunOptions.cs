/*
 * Declares the agent's three command-line verbs. The parser fills one of these classes, and
 * Program runs the mode that matches it. deploy-os and deploy-agent each require a deployment id
 * and a computer id.
 */
using CommandLine;

namespace Selratia.Agent.Service.RunOptions;

/// <summary>
/// Развертывание ОС: регистрация агента и выполнение действий развертывания.
/// </summary>
[Verb("deploy-os", HelpText = "Зарегистрировать агента и выполнить действия развертывания ОС.")]
public class DeployOSOptions
{
    /// <summary>
    /// A missing required option is a parse error, which Program turns into exit code -1.
    /// </summary>
    [Option('d', "deployment-id", Required = true, HelpText = "Идентификатор развертывания ОС.")]
    public int DeploymentId { get; set; }

    [Option('c', "computer-id", Required = true, HelpText = "Идентификатор компьютера.")]
    public int ComputerId { get; set; }
}

/// <summary>
/// Развертывание агента: работа сервисом с отчетом о ходе развертывания.
/// </summary>
[Verb("deploy-agent", HelpText = "Работать сервисом, сообщая серверу о ходе развертывания агента.")]
public class DeployAgentOptions
{
    [Option('d', "deployment-id", Required = true, HelpText = "Идентификатор развертывания агента.")]
    public int DeploymentId { get; set; }

    [Option('c', "computer-id", Required = true, HelpText = "Идентификатор компьютера.")]
    public int ComputerId { get; set; }
}

/// <summary>
/// Program runs this mode with ManualInstallWorker, where deploy-agent uses AgentDeploymentWorker.
/// </summary>
[Verb("run", HelpText = "Работать сервисом.")]
public class RunAsServiceOptions
{
}
