/*
 * Carries an optional Polly resilience pipeline in a MediatR request; a missing pipeline becomes
 * ResiliencePipeline.Empty, so the property is never null.
 */
using MediatR;
using Polly;

namespace Selratia.Agent.Application.Inventory.Commands.CollectInventory;

public record CollectInventoryCommand : 
    IRequest
{
    public CollectInventoryCommand(ResiliencePipeline? resiliencePipeline = default)
    {
        ResiliencePipeline = resiliencePipeline ?? ResiliencePipeline.Empty;
    }

    public ResiliencePipeline ResiliencePipeline { get; init; }
}
