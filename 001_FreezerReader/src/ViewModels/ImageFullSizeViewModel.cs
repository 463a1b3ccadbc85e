/*
 * Displays one image full size and lets the user delete it unless it is marked as saved.
 * Initialize reads the image, the saved flag and an order id from the navigation parameters.
 * Delete asks for confirmation, removes the photo through DataService and then runs Exit. Exit
 * drops the subscriptions and navigates back, passing the order id. The hardware back button also
 * runs Exit while this page is active.
 */
using FreezerReader.Communications;
using FreezerReader.Resx;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System;

namespace FreezerReader.ViewModels
{
    public class ImageFullSizeViewModel : ViewModelBase
    {
        #region Local Properties
        private readonly SubscriptionToken backSubscriptionToken;
        private string curImage;
        /// <summary>
        /// Nullable, so that null is what Exit passes back when no OrderId parameter arrives.
        /// </summary>
        private int? orderId;
        /// <summary>
        /// Defaults to true, so deletion stays available unless a Saved parameter says otherwise.
        /// </summary>
        private bool canDelete = true;
        #endregion
        #region Public Properties
        public DelegateCommand ExitCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        #endregion
        #region Constructors
        public ImageFullSizeViewModel(INavigationStack navigationService,
                                      IPageDialogService pageDialogService,
                                      IEventAggregator eventAggregator,
                                      IDataAccess dataAccess,
                                      IServerSynch synchService) : base(navigationService, pageDialogService, dataAccess, synchService, eventAggregator)
        {
            backSubscriptionToken = AggregatorService.GetEvent<BackButtonPressedEventArgs>().Subscribe(BackButtonPressed);
            ExitCommand = new DelegateCommand(Exit);
            DeleteCommand = new DelegateCommand(Delete);
        }
        public string CurImage
        {
            get => curImage;
            set => SetProperty(ref curImage, value);
        }
        public bool CanDelete
        {
            get => canDelete;
            set => SetProperty(ref canDelete, value);
        }
        #endregion
        /// <summary>
        /// Forces Exit() to run on HW BackButton Pressed
        /// </summary>
        private void BackButtonPressed(bool flag)
        {
            // Only react when ImageFullSize is the page on screen, since other pages receive the
            // same back event.
            if (flag && NavigationService.IsActive("ImageFullSize"))
            {
                Exit();
            }

        }
        /// <summary>
        /// Executes when the Page Appears
        /// </summary>
        /// <param name="parameters">Navigation Parameters</param>
        public override void Initialize(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("Image"))
            {
                CurImage = parameters.GetValue<string>("Image");
            }
            if (parameters.ContainsKey("Saved"))
            {
                // A saved image cannot be deleted here: Saved true gives CanDelete false.
                CanDelete = !parameters.GetValue<bool>("Saved");
            }
            if (parameters.ContainsKey("OrderId"))
            {
                orderId = parameters.GetValue<int?>("OrderId");
            }
        }

        /// <summary>
        /// Navigates back to Previous Page
        /// </summary>
        private async void Exit()
        {
            // Unsubscribing before navigating keeps later back-button events from reaching this
            // instance.
            ServiceUnsubscribe(syncSubscriptionToken, backSubscriptionToken);
            await NavigationService.NavigateBackAsync(new NavigationParameters { { "OrderId", orderId } });
        }
        /// <summary>
        /// Delete Current Image from Order
        /// </summary>
        private async void Delete()
        {
            var result = await DialogService.DisplayAlertAsync(AppResources.dlgTitleAtention, AppResources.msgDeletePhoto, AppResources.dlgOptionYes, AppResources.dlgOptionNo);
            // Answering No leaves the image and the page untouched.
            if (!result)
            {
                return;
            }
            // The photo is removed by the value read from the Image parameter, and then the page
            // closes.
            DataService.Photos_Delete(curImage);
            Exit();
        }
    }
}
