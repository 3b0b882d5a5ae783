/*
 * Shows the appraisal steps as a swipeable carousel whose children are the shared step pages held
 * in static fields on IXBENOApp. Init sets the title, sends the vehicle to every step, rebuilds
 * which steps are children, and then picks the step to open on. A PropertyChanged handler turns
 * each CurrentPage change into a disappearing call on the step tracked in prevItem and an
 * appearing call on the new one. The steps move the carousel with GotoNextTab and GoToPreviousTab,
 * which rebuild membership first and then walk Children in order, matching pages by StyleId.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using IXBENO.Mobile.Helpers;
using IXBENO.Mobile.Service.Models.Vehicle;

namespace IXBENO.Mobile.Pages
{
    /// <summary>
    /// Carousel of appraisal steps. The step pages are shared IXBENOApp instances, so every step
    /// reaches this carousel through those shared fields, and membership in Children decides which
    /// steps can be swiped to.
    /// </summary>
    public class AppraisalInformation : CarouselPage
    {
        /// <summary>
        /// The step that was last told it appears. Init clears it before choosing the opening step,
        /// so that choice sends no disappearing call to whichever page was current before.
        /// </summary>
        TabbedViewBase prevItem;
        public AppraisalInformation(Vehicle vehicle, bool isAppraisal)
        {
            this.PropertyChanged += (sender, args) =>
            {
                try
                {
                    if (args.PropertyName == nameof(this.CurrentPage))
                    {
                        // The order matters: prevItem is reassigned only after it has been told it
                        // disappears, so the outgoing step always gets that call before the
                        // incoming step appears.
                        prevItem?.InvokeDisappearing();

                        (this.CurrentPage as TabbedViewBase)?.InvokeAppearing();

                        prevItem = this.CurrentPage as TabbedViewBase;
                    }
                }
                catch (Exception ex)
                {
                    // A failure inside a step's appearing or disappearing handler is logged and
                    // swallowed. The carousel keeps the new page, and prevItem may be left on the
                    // old one.
                    DiskCache.LogError(ex, "AppraisalInformation.PropertyChanged");
                }
            };
            // Subscribed before Init, so the page Init opens on is told that it appears.
            Init(vehicle);

            base.Disappearing += (sender, args) =>
            {
                // When the whole carousel leaves the screen, only the disposition step is told
                // that it disappears.
                IXBENOApp.PAGE_DISPOSITION?.InvokeDisappearing();
            };
        }
        public void Init(Vehicle vehicle)
        {
            // The title is built as year, make and model. For example, Details with Year 2015,
            // Make Ford and Model Focus gives "2015 Ford Focus". A Year of 0 gives "Unknown Ford
            // Focus", null Details give "Unknown" followed by two spaces, and a null vehicle gives
            // "New Appraisal".
            this.Title = vehicle == null ? "New Appraisal" : string.Format("{0}", vehicle.Details == null || vehicle.Details.Year <= 0 ? "Unknown" : vehicle.Details.Year.ToString()) + string.Format(" {0} {1}", vehicle.Details == null ? string.Empty : vehicle.Details.Make, vehicle.Details == null ? string.Empty : vehicle.Details.Model);

            try
            {
                NewDataIsReady(vehicle);
                prevItem = null;
                // NewDataIsReady only queues its visibility pass to the main thread, so it is also
                // run here directly. This puts Children in place before the next call searches
                // them.
                ReEvaluateTabVisibility(vehicle);
                DecideOnTargetPageForAppraisal(vehicle);
            }
            catch (Exception ex)
            {
                DiskCache.LogError(ex);
            }
        }

        /// <summary>
        /// Picks the first step the appraisal still needs, in this priority: auction, missing
        /// customer name, vehicle, photos, then disposition. A null vehicle leaves CurrentPage
        /// unchanged.
        /// </summary>
        private void DecideOnTargetPageForAppraisal(Vehicle v)
        {
            ContentPage defaultPage = null;

            if (v != null)
            {
                if (AuctionHelpers.IsVehicleOnAuction(v) || AuctionHelpers.HasAuctionedStatuses(v) || AuctionHelpers.IsVehicleInHoldingPatternOrBooked(v))
                {
                    defaultPage = IXBENOApp.PAGE_AUCTION;
                }

                // A vehicle with no Customer is never sent to the customer step, because that step
                // is removed from Children in that case.
                if (defaultPage == null && v.Customer != null)
                {
                    if (string.IsNullOrEmpty(v.Customer.FirstName) || string.IsNullOrEmpty(v.Customer.LastName))
                    {
                        defaultPage = IXBENOApp.PAGE_CUSTOMER;
                    }
                }

                if (defaultPage == null && v.LiveInventoryId <= 0)
                {
                    defaultPage = IXBENOApp.PAGE_VEHICLE;
                }

                // Treats "-1" like an empty value. If Details is null, the Year comparison is
                // false, but string.IsNullOrEmpty(null) is true. A null UpsellQuestions makes
                // every answer compare equal to null. Either case leads to the vehicle step.
                if (defaultPage == null && v.LiveInventoryId > 0)
                {
                    if (v.Details?.Year <= 0 ||
                        string.IsNullOrEmpty(v.Details?.Make) || v.Details?.Make == "-1" ||
                        string.IsNullOrEmpty(v.Details?.Model) || v.Details?.Model == "-1" ||
                        string.IsNullOrEmpty(v.Details?.SelectedTransmission) || v.Details?.SelectedTransmission == "-1" ||
                        string.IsNullOrEmpty(v.Details?.SelectedTrimStyle) || v.Details?.SelectedTrimStyle == "-1" ||
                        string.IsNullOrEmpty(v.Details?.Upholstery) || v.Details?.Upholstery == "-1" ||
                        string.IsNullOrEmpty(v.Details?.ExteriorColour) || v.Details?.ExteriorColour == "-1" ||
                        string.IsNullOrEmpty(v.Details?.InteriorColour) || v.Details?.InteriorColour == "-1" ||
                        string.IsNullOrEmpty(v.Details?.MileageUnit) || v.Details?.MileageUnit == "-1" ||
                        v.Details?.Mileage <= 0 ||
                        v.Details?.UpsellQuestions?.HasExtendedWarranty == null ||
                        v.Details?.UpsellQuestions?.HasRegisteredLien == null ||
                        v.Details?.UpsellQuestions?.HasRustProofing == null ||
                        v.Details?.UpsellQuestions?.ServiceRecordsProvided == null ||
                        v.Details?.UpsellQuestions?.InteriorProtected == null ||
                        v.Details?.UpsellQuestions?.NonSmokerVehicle == null ||
                        v.Details?.UpsellQuestions?.PaintProtected == null ||
                        v.Details?.UpsellQuestions?.NumberOfKeys == null ||
                        v.Details?.UpsellQuestions?.NumberOfKeyFobs == null ||
                        v.Details?.UpsellQuestions?.VehicleManual == null)
                    {
                        defaultPage = IXBENOApp.PAGE_VEHICLE;
                    }
                }

                if (defaultPage == null)
                {
                    // An empty photo list counts the same as a null one.
                    if (v.VehiclePhotos == null || !v.VehiclePhotos.Any())
                    {
                        defaultPage = IXBENOApp.PAGE_PHOTOS;
                    }
                }

                if (defaultPage == null)
                {
                    defaultPage = IXBENOApp.PAGE_DISPOSITION;
                }

                foreach (var element in this.Children)
                {
                    // Pages are matched by StyleId, not by reference. If the chosen step is not a
                    // child, for example an auction step without VIN or lane, CurrentPage stays as
                    // it was.
                    if (element.StyleId == defaultPage.StyleId) { CurrentPage = element; return; }
                }
            }
        }
        public void NewDataIsReady(Vehicle vehicle)
        {
            // The visibility pass is queued through BeginInvokeOnMainThread, so Children may not
            // reflect this vehicle yet when the method returns.
            Device.BeginInvokeOnMainThread(() => ReEvaluateTabVisibility(vehicle));

            TabbedViewBase[] tabs = new TabbedViewBase[]
            {
                IXBENOApp.PAGE_CUSTOMER,
                IXBENOApp.PAGE_VEHICLE,
                IXBENOApp.PAGE_DISCLOSURES,
                IXBENOApp.PAGE_INSPECTION,
                IXBENOApp.PAGE_PHOTOS,
                IXBENOApp.PAGE_DISPOSITION,
                IXBENOApp.PAGE_AUCTION,
            };

            // Every shared step receives the data, including steps that are not children at the
            // moment. A step that is added later therefore already holds the current vehicle.
            foreach (var tab in tabs)
            {
                tab.InvokeDataReady(vehicle);
            }
        }
        public void NewStatusIsReady(MobileVehicleStatusInfo statusInfo)
        {
            TabbedViewBase[] tabs = new TabbedViewBase[]
            {
                IXBENOApp.PAGE_CUSTOMER,
                IXBENOApp.PAGE_VEHICLE,
                IXBENOApp.PAGE_DISCLOSURES,
                IXBENOApp.PAGE_INSPECTION,
                IXBENOApp.PAGE_PHOTOS,
                IXBENOApp.PAGE_DISPOSITION,
                IXBENOApp.PAGE_AUCTION,
            };

            foreach (var tab in tabs)
            {
                // Broadcasts the status to all seven steps without re-evaluating which steps are
                // visible.
                tab.InvokeNewVehicleStatusReady(statusInfo);
            }
        }
        public void ReEvaluateTabVisibility(Vehicle vehicle)
        {
            try
            {
                bool hasVin = !string.IsNullOrEmpty(vehicle?.Details?.Vin);
                bool hasAuctionStatus = AuctionHelpers.IsVehicleOnAuction(vehicle)
                    || AuctionHelpers.HasAuctionedStatuses(vehicle)
                    || AuctionHelpers.IsVehicleInHoldingPatternOrBooked(vehicle);
                // A null vehicle is a new appraisal, so it keeps the customer step.
                bool isCustomerForSaleLane = vehicle != null && vehicle.Customer == null;

                // Only the customer step is ever removed. Other steps are only added, so they stay
                // even if the VIN is later cleared.
                if (isCustomerForSaleLane && this.Children.Contains(IXBENOApp.PAGE_CUSTOMER)) { this.Children.Remove(IXBENOApp.PAGE_CUSTOMER); }
                // Added steps go to the end. If the customer step was removed earlier and a
                // customer then appears, it returns after the other steps rather than first.
                if (!isCustomerForSaleLane && !this.Children.Contains(IXBENOApp.PAGE_CUSTOMER)) { this.Children.Add(IXBENOApp.PAGE_CUSTOMER); }
                if (!this.Children.Contains(IXBENOApp.PAGE_VEHICLE)) { this.Children.Add(IXBENOApp.PAGE_VEHICLE); }
                // Disclosures, inspection, photos and disposition need either a VIN or the lane
                // without a customer. A new appraisal with no VIN shows only the customer and
                // vehicle steps.
                if (!this.Children.Contains(IXBENOApp.PAGE_DISCLOSURES) && (isCustomerForSaleLane || hasVin)) { this.Children.Add(IXBENOApp.PAGE_DISCLOSURES); }
                if (!this.Children.Contains(IXBENOApp.PAGE_INSPECTION) && (isCustomerForSaleLane || hasVin)) { this.Children.Add(IXBENOApp.PAGE_INSPECTION); }
                if (!this.Children.Contains(IXBENOApp.PAGE_PHOTOS) && (isCustomerForSaleLane || hasVin)) { this.Children.Add(IXBENOApp.PAGE_PHOTOS); }
                if (!this.Children.Contains(IXBENOApp.PAGE_DISPOSITION) && (isCustomerForSaleLane || hasVin)) { this.Children.Add(IXBENOApp.PAGE_DISPOSITION); }
                // The auction step also needs the vehicle to be on auction, to carry an auctioned
                // status, or to be in a holding pattern or booked.
                if (!this.Children.Contains(IXBENOApp.PAGE_AUCTION) && (isCustomerForSaleLane || hasVin)
                    && hasAuctionStatus)
                { this.Children.Add(IXBENOApp.PAGE_AUCTION); }

                // Requests a new layout after the membership changes.
                this.ForceLayout();
            }
            catch (Exception ex)
            {
                DiskCache.LogError(ex, "AppraisalInformation.ReEvaluateTabVisibility for vehicle " + (vehicle == null ? "null" : vehicle.ToString()));
            }
        }
        public void GotoNextTab(Vehicle v, TabbedViewBase currentPage)
        {
            if (v != null)
            {
                // Rebuilds membership first so that steps unlocked by the current step appear as
                // next. For example, with Children [customer, vehicle] and a VIN just entered, the
                // list becomes [customer, vehicle, disclosures, inspection, photos, disposition],
                // and next from vehicle is disclosures.
                ReEvaluateTabVisibility(v);
            }

            bool found = false;

            foreach (var element in this.Children)
            {
                // The child after the matching one becomes current. If the match is the last
                // child, the loop ends and the page stays.
                if (found) { CurrentPage = element; break; }
                if (element.StyleId == currentPage.StyleId) { found = true; }
            }
            if (!found)
            {
                // If the calling step is not a child, the carousel falls back to the first child.
                CurrentPage = this.Children.First();
            }
        }
        public void GoToPreviousTab(Vehicle v, TabbedViewBase currentPage)
        {
            if (v != null)
            {
                ReEvaluateTabVisibility(v);
            }

            bool found = false;
            ContentPage prev = null;

            foreach (var element in this.Children)
            {
                // When the current page is the first child, prev is still null, so the current page
                // stays.
                if (element.StyleId == currentPage.StyleId) { found = true; if (prev != null) { CurrentPage = prev; } break; }
                // prev always holds the child just before the one being checked, which is the page
                // chosen once the match is found.
                prev = element;
            }
            if (!found)
            {
                // The same fallback as GotoNextTab: a caller that is not a child sends the
                // carousel to the first child.
                CurrentPage = this.Children.First();
            }
        }
    }
}
