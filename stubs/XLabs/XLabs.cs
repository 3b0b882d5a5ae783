// Stand-in for XLabs.Core, XLabs.IoC and XLabs.Platform (not served by NuGet): only the members
// that the app calls. The IoC container works for real; the device and its media picker are
// handed in by the platform (stubs/Android's AndroidDevice).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace XLabs
{
	public class EventArgs<T> : EventArgs
	{
		public EventArgs(T value)
		{
			Value = value;
		}

		public T Value { get; private set; }
	}
}

namespace XLabs.Ioc
{
	public interface IResolver
	{
		T Resolve<T>() where T : class;
	}

	public interface IDependencyContainer
	{
		IDependencyContainer Register<T>(Func<IResolver, T> func) where T : class;
		IResolver GetResolver();
	}

	public class SimpleContainer : IDependencyContainer, IResolver
	{
		private readonly Dictionary<Type, Func<IResolver, object>> _factories = new Dictionary<Type, Func<IResolver, object>>();

		public IDependencyContainer Register<T>(Func<IResolver, T> func) where T : class
		{
			_factories[typeof(T)] = r => func(r);
			return this;
		}

		public IResolver GetResolver()
		{
			return this;
		}

		public T Resolve<T>() where T : class
		{
			return _factories.TryGetValue(typeof(T), out var f) ? (T)f(this) : null;
		}
	}

	public static class Resolver
	{
		private static IResolver _resolver;

		public static void SetResolver(IResolver resolver)
		{
			_resolver = resolver;
		}

		public static T Resolve<T>() where T : class
		{
			if (_resolver == null)
				throw new InvalidOperationException("Resolver not set");
			return _resolver.Resolve<T>();
		}
	}
}

namespace XLabs.Platform.Device
{
	using XLabs.Platform.Services.Media;

	public interface IDisplay
	{
		int Height { get; }
		int Width { get; }
		double Xdpi { get; }
		double Ydpi { get; }
		double Scale { get; }
	}

	public interface IDevice
	{
		IDisplay Display { get; }
		IMediaPicker MediaPicker { get; }
	}
}

namespace XLabs.Platform.Services.Media
{
	public enum CameraDevice
	{
		Rear,
		Front
	}

	public class MediaStorageOptions
	{
		public string Directory { get; set; }
		public string Name { get; set; }
		public int? MaxPixelDimension { get; set; }
	}

	public class CameraMediaStorageOptions : MediaStorageOptions
	{
		public CameraDevice DefaultCamera { get; set; }
	}

	public sealed class MediaFile : IDisposable
	{
		public MediaFile(string path)
		{
			Path = path;
		}

		public string Path { get; private set; }

		public void Dispose()
		{
		}
	}

	public interface IMediaPicker
	{
		Task<MediaFile> TakePhotoAsync(CameraMediaStorageOptions options);
	}
}
