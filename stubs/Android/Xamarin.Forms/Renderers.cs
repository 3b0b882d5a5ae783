// Stand-in for the renderer base classes of Xamarin.Forms.Platform.Android: what a custom renderer derives from.
using System;

namespace Xamarin.Forms.Platform.Android
{
	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement NewElement { get; private set; }

		public TElement OldElement { get; private set; }
	}

	public interface IVisualElementRenderer : IRegisterable
	{
		VisualElement Element { get; }

		void SetElement(VisualElement element);
	}

	public abstract class VisualElementRenderer<TElement> : global::Android.Views.View, IVisualElementRenderer where TElement : VisualElement
	{
		protected VisualElementRenderer(global::Android.Content.Context context) : base(context)
		{
		}

		public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

		public TElement Element { get; private set; }

		VisualElement IVisualElementRenderer.Element
		{
			get { return Element; }
		}

		/// <summary>
		/// Only stores the element and raises ElementChanged, unlike Xamarin.Forms, where this
		/// method also throws ArgumentNullException for a null element and sets up the native
		/// view's children and tracking.
		/// </summary>
		public void SetElement(TElement element)
		{
			var oldElement = Element;
			Element = element;
			OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
		}

		void IVisualElementRenderer.SetElement(VisualElement element)
		{
			SetElement((TElement)element);
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
		{
			ElementChanged?.Invoke(this, e);
		}
	}

	public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
	{
		protected ViewRenderer(global::Android.Content.Context context) : base(context)
		{
		}
	}
}
