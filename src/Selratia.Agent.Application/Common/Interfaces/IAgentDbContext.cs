/*
 * Declares the Entity Framework Core context contract: entity sets for settings, deployments,
 * packages and app packages, plus the database facade, async saving and change inspection.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Selratia.Agent.Domain.Entities;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Selratia.Agent.Application.Common.Interfaces
{
	public interface IAgentDbContext
	{
		DbSet<AppSetting> AppSettings { get; }
		DbSet<Deployment> Deployments { get; }
		DbSet<Domain.Entities.Package> Packages { get; }
		public DbSet<AppPackage> AppPackages { get; }

		DatabaseFacade Database { get; }

		Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);

		bool HasChanges();

		/// <summary>
		/// Takes a predicate over change-tracker entries of TEntity; TEntity must be a reference
		/// type, as EF Core entity entries require.
		/// </summary>
		IEnumerable<TEntity> GetChangedEntities<TEntity>(System.Predicate<EntityEntry<TEntity>> predicate) where TEntity : class;
	}
}
