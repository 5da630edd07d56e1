/*
 * Maps the agent's settings, packages and deployments to EF Core. Each save first publishes the
 * domain events that tracked entities have queued, through MediatR. Two helper methods let callers
 * look at pending changes before they save.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Domain.Common;
using Selratia.Agent.Domain.Entities;
using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Infrastructure.Data;

/// <summary>
/// The agent's local database. Ids come from the server; all package kinds share one table told
/// apart by Type.
/// </summary>
public class AgentDbContext : DbContext, IAgentDbContext
{
    private readonly IPublisher _publisher;

    public AgentDbContext(DbContextOptions<AgentDbContext> options, IPublisher publisher) : base(options)
    {
        _publisher = publisher;
    }

    public DbSet<AppSetting> AppSettings => Set<AppSetting>();
    public DbSet<Deployment> Deployments => Set<Deployment>();
    public DbSet<Package> Packages => Set<Package>();
    public DbSet<AppPackage> AppPackages => Set<AppPackage>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Ids are never generated by the database; the caller sets them, e.g. the initializer
        // creates the settings row with Id 1.
        modelBuilder.Entity<AppSetting>().Property(s => s.Id).ValueGeneratedNever();

        // Package rows are mapped as table-per-hierarchy. The Type value decides which subclass EF
        // materializes, and the subclass-only columns are nullable in the table.
        modelBuilder.Entity<Package>(package =>
        {
            package.Property(p => p.Id).ValueGeneratedNever();
            package.Property(p => p.Name).HasMaxLength(PackageConstraints.MaxLengthName);
            package.HasDiscriminator(p => p.Type)
                .HasValue<AppPackage>(PackageType.Application)
                .HasValue<ScriptPackage>(PackageType.Script)
                .HasValue<WindowsCatalogPackage>(PackageType.WindowsCatalog)
                .HasValue<WindowsUpdatePackage>(PackageType.WindowsUpdate);
        });

        modelBuilder.Entity<Deployment>(deployment =>
        {
            deployment.Property(d => d.Id).ValueGeneratedNever();
            // Each deployment points to one package through PackageId, and a package's Deployments
            // collection is the other end of that link.
            deployment.HasOne(d => d.Package).WithMany(p => p.Deployments).HasForeignKey(d => d.PackageId);
        });
    }

    public bool HasChanges() => ChangeTracker.HasChanges();

    /// <summary>
    /// The predicate sees each tracked entry of the type, with its state, before saving. An entity
    /// is returned whatever its state, so callers must filter on state themselves.
    /// </summary>
    public IEnumerable<TEntity> GetChangedEntities<TEntity>(Predicate<EntityEntry<TEntity>> predicate) where TEntity : class
        => ChangeTracker.Entries<TEntity>().Where(e => predicate(e)).Select(e => e.Entity);

    /// <summary>
    /// The entities' queued events are published before the save, so what their handlers change is
    /// saved with the rest.
    /// </summary>
    public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        // ToList takes a snapshot of the entities with queued events, so clearing them below does
        // not change the set being read.
        var entities = ChangeTracker.Entries<BaseEntity>()
            .Select(e => e.Entity)
            .Where(e => e.DomainEvents.Count > 0)
            .ToList();
        var domainEvents = entities.SelectMany(e => e.DomainEvents).ToList();
        // Events are cleared before publishing. A handler that saves through this context again
        // therefore does not publish them a second time. Events queued by the handlers themselves
        // are not published in this save.
        entities.ForEach(e => e.ClearDomainEvents());

        foreach (var domainEvent in domainEvents)
        {
            await _publisher.Publish(domainEvent, cancellationToken);
        }

        // Runs after every handler has finished, so what the handlers changed on tracked entities
        // is written in the same save.
        return await base.SaveChangesAsync(cancellationToken);
    }
}
