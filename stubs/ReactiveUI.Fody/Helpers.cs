// Stand-in for ReactiveUI.Fody (not served by NuGet): the attributes and ToPropertyEx the view models use.
// [Reactive] setters are woven by PropertyChanged.Fody in the desktop app; ToPropertyEx fills an
// [ObservableAsProperty] auto-property itself and raises PropertyChanged for it.
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reflection;

namespace ReactiveUI.Fody.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ObservableAsPropertyAttribute : Attribute
    {
    }

    public static class ObservableAsPropertyExtensions
    {
        /// <summary>
        /// Each value goes into the property's backing field on the main thread, followed by
        /// PropertyChanged.
        /// </summary>
        public static IDisposable ToPropertyEx<TObj, TRet>(this IObservable<TRet> item, TObj source,
            Expression<Func<TObj, TRet>> property)
            where TObj : ReactiveObject
        {
            var member = ((MemberExpression)property.Body).Member;
            var name = member.Name;
            var field = member.DeclaringType!.GetField($"<{name}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)
                ?? throw new InvalidOperationException($"{typeof(TObj).Name}.{name} is not an auto-property.");
            return item.ObserveOn(RxApp.MainThreadScheduler).Subscribe(value =>
            {
                field.SetValue(source, value);
                source.RaisePropertyChanged(name);
            });
        }
    }
}
