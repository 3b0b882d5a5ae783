/*
 * Base page for tabbed views that lets outside code notify a tab: each event has a public Invoke
 * method that raises it, so callers need not check for subscribers. The editability and lookup
 * helpers pass through to UIHelpers. GetInvalidData is a hook for subclasses to report invalid
 * sections, and it is empty by default.
 */
using IXBENO.Mobile;
using IXBENO.Mobile.Helpers;
using IXBENO.Mobile.Service;
using IXBENO.Mobile.Service.Models;
using IXBENO.Mobile.Service.Models.Vehicle;

using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace IXBENO.Mobile.Pages
{
    public class TabbedViewBase : ContentPage
    {
        public event AdditionalPhotoAddedEventHandler AdditionalPhotoAdded;

        public delegate void AdditionalPhotoAddedEventHandler();

        public event DataReadyEventHandler DataReady;

        public delegate void DataReadyEventHandler(Vehicle vehicle);

        /// <summary>
        /// This event is declared here, apart from the page's own lifecycle events of the same
        /// name, and it fires only through InvokeAppearing.
        /// </summary>
        public event AppearingEventHandler Appearing;

        public delegate void AppearingEventHandler();

        public event DisappearingEventHandler Disappearing;

        public delegate void DisappearingEventHandler();

        public event StoreDataAvailableEventHandler StoreDataAvailable;

        public delegate void StoreDataAvailableEventHandler();

        public event NewVehicleStatusReadyEventHandler NewVehicleStatusReady;

        public delegate void NewVehicleStatusReadyEventHandler(MobileVehicleStatusInfo statusInfo);

        public void InvokeDataReady(Vehicle v)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            var handler = DataReady;
            handler?.Invoke(v);
        }

        public void InvokeDisappearing()
        {
            var handler = Disappearing;
            handler?.Invoke();
        }

        public void InvokeAppearing()
        {
            var handler = Appearing;
            handler?.Invoke();
        }

        public void InvokeStoreDataAvailable()
        {
            var handler = StoreDataAvailable;
            handler?.Invoke();
        }

        public void InvokeAdditionalPhotoAdded()
        {
            var handler = AdditionalPhotoAdded;
            handler?.Invoke();
        }

        public void InvokeNewVehicleStatusReady(MobileVehicleStatusInfo statusInfo)
        {
            var handler = NewVehicleStatusReady;
            handler?.Invoke(statusInfo);
        }

        protected void EvaluateVehicleEditability(VisualElement mainLayout, MobileVehicleStatusInfo mobileVehicleStatusInfo)
        {
            try
            {
                UIHelpers.EvaluateVehicleEditability(mainLayout, mobileVehicleStatusInfo);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the caller carries on and the layout's
                // editability is left as it was; "nullId" marks a layout without a StyleId.
                DiskCache.LogError($"EvaluateVehicleEditability for {mainLayout.StyleId ?? "nullId"}", ex);
            }
        }

        internal static T Find<T>(Layout<View> parent, string id) where T : View
        {
            return UIHelpers.Find<T>(parent, id);
        }

        /// <summary>
        /// Returns a dictionary with keys of section names and values of descriptions
        /// </summary>
        /// <returns></returns>
        public virtual Dictionary<string, string> GetInvalidData()
        {
            // A new empty dictionary means no invalid sections; overrides fill it per section.
            return new Dictionary<string, string>();
        }
    }

}
