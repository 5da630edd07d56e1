// Stand-in for Cogs.Threading (not served by NuGet): ReentrantAsyncLock.WithLockAsync as ScriptsCache calls it.
namespace Cogs.Threading
{
    /// <summary>
    /// An async lock that the flow holding it may take again: a nested WithLockAsync runs at once.
    /// </summary>
    public class ReentrantAsyncLock
    {
        private readonly SemaphoreSlim _semaphore = new(1, 1);
        private readonly AsyncLocal<bool> _held = new();

        public async Task<T> WithLockAsync<T>(Func<Task<T>> body, CancellationToken cancellationToken = default)
        {
            if (_held.Value)
            {
                return await body();
            }
            await _semaphore.WaitAsync(cancellationToken);
            try
            {
                _held.Value = true;
                return await body();
            }
            finally
            {
                _held.Value = false;
                _semaphore.Release();
            }
        }

        public Task<T> WithLockAsync<T>(Func<T> body, CancellationToken cancellationToken = default)
            => WithLockAsync(() => Task.FromResult(body()), cancellationToken);

        public Task WithLockAsync(Action body, CancellationToken cancellationToken = default)
            => WithLockAsync(() => { body(); return true; }, cancellationToken);
    }
}
