namespace PriraLix.MobileErp
{
    public static class FluentExtensions
    {
        /// <summary>
        /// Runs the action on the object and returns it, so set-up calls can be chained.
        /// </summary>
        public static T Apply<T>(this T obj, System.Action<T> action)
        {
            action(obj);
            return obj;
        }
    }
}
