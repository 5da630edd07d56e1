/*
 * Synchronises a DbSet with a source collection using a caller-supplied match test. Matched
 * entities are updated from their source through AutoMapper, unmatched sources are mapped and
 * added, and unmatched entities are removed. The changes are only tracked; saving is left to the
 * caller.
 */
using AutoMapper;
using Ardalis.GuardClauses;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Selratia.Agent.Application.Extensions
{
    public static class DbSetExtensions
    {
        public static async Task Merge<TSource, TDestination>(this DbSet<TDestination> destSet, IEnumerable<TSource> sourceSet, Func<TSource, TDestination, bool> comparer, IMapper mapper, CancellationToken cancellationToken = default) where TSource : class where TDestination : class
        {
            // Loads the whole table into memory, and the matching below runs against this
            // snapshot.
            var destData = await destSet.ToArrayAsync(cancellationToken);
            // Yields every matching pair, so a source that matches two entities updates both.
            var update = (from s in sourceSet
                          from d in destData
                          where comparer(s, d)
                          select (s, d));
            foreach (var (s, d) in update)
            {
                mapper.Map(s, d);
            }
            // This query is lazy and runs inside AddRange. It checks against the snapshot, so
            // newly added entities never count as matches.
            var added = sourceSet
                .Where(s => !destData.Any(d => comparer(s, d)))
                .Select(s => mapper.Map<TDestination>(s));

            destSet.AddRange(added);

            // Entities with no matching source are removed. Note that sourceSet is enumerated
            // again here.
            var removed = destData
                .Where(d => !sourceSet.Any(s => comparer(s, d)));

            destSet.RemoveRange(removed);
        }
    }
}
