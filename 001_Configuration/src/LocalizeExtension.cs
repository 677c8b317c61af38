/*
 * A XAML markup extension that returns text from a resource key. ProvideValue ignores the service
 * provider and returns Strings.Localize for the key given to the constructor, looked up again each
 * time the markup is evaluated.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Configuration
{
    /// <summary>
    /// Markup extension that resolves a localized string from its resource key.
    /// </summary>
    [System.Windows.Markup.MarkupExtensionReturnType(typeof(string))]
    internal sealed class LocalizeExtension : System.Windows.Markup.MarkupExtension
    {
        private readonly string key;

        public LocalizeExtension(string key)
        {
            this.key = key;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return rdpguard_ui.Strings.Localize(this.key);
        }
    }
}
