using System.Collections.Generic;

namespace Nexo_Import_Towarow_XLS;

/// <summary>
/// Returns the stored value when the key exists, otherwise the given default; the dictionary is
/// never modified.
/// </summary>
internal static class DictionaryExtensions
{
    /// <summary>
    /// Próbuje pobrać wartość dla klucza. Jeśli nie istnieje, zwraca domyślną.
    /// </summary>
    public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue defaultValue = default)
    {
        return dict.TryGetValue(key, out var value) ? value : defaultValue;
    }
}
