/*
 * Carries an inventory script's raw bytes together with its modification date.
 */
namespace Selratia.Agent.Application.Common.Interfaces.InventoryService;
public record GetInventoryScriptResult(DateTime ModifiedDate, byte[] Data);
