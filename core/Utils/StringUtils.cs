using System;
using System.Windows.Input;

namespace Telsavex.Core.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// True when the hotkey setting ("F5", "Alt + 1", ...) names this key. A setting that names
        /// no key, such as the default "사용 안함", matches none.
        /// </summary>
        public static bool IsMatchKey(string setting, Key key)
        {
            var name = (setting ?? string.Empty).Split('+')[^1].Trim();
            if (name.Length == 1 && char.IsDigit(name[0]))
                name = "D" + name;
            return !int.TryParse(name, out _) && Enum.TryParse<Key>(name, true, out var named) && named == key;
        }
    }
}
