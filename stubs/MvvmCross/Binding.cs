// Stand-in for MvvmCross 4's Android binding (no registry serves it): the local:MvxBind attributes of inflated
// layouts, e.g. "Text Status; Visibility IsEnroled, Converter=InverseBool; Click AccountCommand".
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Android.Views;
using Android.Widget;
using MvvmCross.Platform.Converters;

namespace MvvmCross.Binding.Droid
{
    internal static class MvxBinder
    {
        // Text and Visibility (a bool: Visible or Gone) follow the source property as it changes; Click runs the
        // command. A converter named X is the class XConverter of a loaded assembly.
        internal static void Bind(IEnumerable<View> views, object source)
        {
            foreach (var view in views)
            {
                if (source == null || !view.Attributes.TryGetValue("local:MvxBind", out var text))
                {
                    continue;
                }
                foreach (var binding in text.Split(';').Select(b => b.Trim()).Where(b => b.Length > 0))
                {
                    var parts = binding.Split(',');
                    var words = parts[0].Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                    var target = words[0];
                    var path = words[1].Trim();
                    var converterName = parts.Skip(1).Select(p => p.Split('=')).Where(p => p[0].Trim() == "Converter").Select(p => p[1].Trim()).FirstOrDefault();
                    var converter = converterName == null ? null : FindConverter(converterName);
                    Func<object> read = () =>
                    {
                        var property = source.GetType().GetProperty(path)
                            ?? throw new InvalidOperationException(source.GetType().Name + " has no property " + path);
                        var value = property.GetValue(source);
                        return converter == null ? value : converter.Convert(value, typeof(object), null, CultureInfo.CurrentUICulture);
                    };
                    if (target == "Click")
                    {
                        view.Click += (s, e) =>
                        {
                            var command = (ICommand)read();
                            if (command.CanExecute(null))
                            {
                                command.Execute(null);
                            }
                        };
                        continue;
                    }
                    Action apply = target switch
                    {
                        "Text" => () => ((TextView)view).Text = read()?.ToString(),
                        "Visibility" => () => view.Visibility = (bool)read() ? ViewStates.Visible : ViewStates.Gone,
                        _ => throw new NotSupportedException("Binding target " + target)
                    };
                    apply();
                    if (source is INotifyPropertyChanged notifying)
                    {
                        notifying.PropertyChanged += (s, e) =>
                        {
                            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == path)
                            {
                                apply();
                            }
                        };
                    }
                }
            }
        }

        private static MvxValueConverter FindConverter(string name)
        {
            var type = MvvmCross.Platform.MvxLoadedTypes.All()
                .FirstOrDefault(t => t.Name == name + "Converter" && typeof(MvxValueConverter).IsAssignableFrom(t))
                ?? throw new InvalidOperationException("No converter " + name + "Converter");
            return (MvxValueConverter)Activator.CreateInstance(type);
        }
    }
}
