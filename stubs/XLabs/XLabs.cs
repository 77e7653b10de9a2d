// Stand-in for the XLabs.Forms, XLabs.IoC and XLabs.Platform packages: the check box control, the
// service resolver the platform head fills, and the device and phone-service contracts.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public class CheckBox : View
    {
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create(
            nameof(Checked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CheckBox)bindable).CheckedChanged?.Invoke(bindable, EventArgs.Empty));

        public event EventHandler CheckedChanged;

        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }
    }
}

namespace XLabs.Forms.Mvvm
{
    /// <summary>Imported by pages; nothing of it is used.</summary>
    public class ViewFactory
    {
    }
}

namespace XLabs.Ioc
{
    public interface IResolver
    {
        T Resolve<T>() where T : class;
    }

    /// <summary>
    /// Holds the services the platform head registers: Register, then Resolver.SetResolver(container.GetResolver()).
    /// </summary>
    public class SimpleContainer : IResolver
    {
        private readonly Dictionary<Type, Func<IResolver, object>> _services = new Dictionary<Type, Func<IResolver, object>>();

        public SimpleContainer Register<T>(Func<IResolver, T> func) where T : class
        {
            _services[typeof(T)] = func;
            return this;
        }

        public IResolver GetResolver()
        {
            return this;
        }

        public T Resolve<T>() where T : class
        {
            return _services.TryGetValue(typeof(T), out var func) ? (T)func(this) : null;
        }
    }

    public static class Resolver
    {
        private static IResolver _resolver;

        public static void SetResolver(IResolver resolver)
        {
            _resolver = resolver;
        }

        /// <summary>Null when nothing was registered for T.</summary>
        public static T Resolve<T>() where T : class
        {
            return _resolver?.Resolve<T>();
        }
    }
}

namespace XLabs.Platform.Services
{
    public interface IPhoneService
    {
        void DialNumber(string number);
    }
}

namespace XLabs.Platform.Services.IO
{
    /// <summary>Imported by pages; nothing of it is used.</summary>
    public interface IFileManager
    {
    }
}

namespace XLabs.Platform.Device
{
    public interface IDevice
    {
        /// <summary>Null on a device without telephony.</summary>
        XLabs.Platform.Services.IPhoneService PhoneService { get; }
    }
}
