/*
 * Wraps an instance of T and, on construction, reads each public property that has both a getter
 * and a setter and writes its value straight back twice, so any logic in those setters runs again
 * on the current values.
 */
namespace SybeFen.Models.CustomDesigner
{
    public class PropertyObserver<T>
        where T : class
    {
        public PropertyObserver(T instance)
        {
            _instance = instance;
            AttachToProperties();
        }
        private void AttachToProperties()
        {
            foreach (var p in typeof(T).GetProperties())
            {
                if (p == null || !p.CanRead || !p.CanWrite)
                    continue;

                var value = p.GetValue(_instance);
                p.SetValue(_instance, value);
                p.SetValue(_instance, value);
            }
        }
        private readonly T _instance;
    }
}
