/*
 * Hosts the notifications list and passes its work to a NotificationsViewModel that the
 * constructor creates and sets as DataContext, so bindings in the markup resolve against it.
 * EnsureInitialized starts the view model's initialization on a thread-pool thread.
 * AddUnreadNotification and ResetToUninitialized do nothing until the view model reports itself
 * initialized. Errors are logged instead of being thrown to the caller. Mouse-wheel input over the
 * inner list is rerouted to the outer ScrollViewer.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core;
using Ralleza.Windows.ViewModels;
using Serilog;
using Application = System.Windows.Application;
using Grid = System.Windows.Controls.Grid;
using ListBox = System.Windows.Controls.ListBox;
using RadioButton = System.Windows.Controls.RadioButton;
using UserControl = System.Windows.Controls.UserControl;

namespace Ralleza.Windows
{
    /// <summary>
    ///     Interaction logic for NotificationsPanel.xaml
    /// </summary>
    public partial class NotificationsPanel : UserControl
    {
        private readonly NotificationsViewModel _vm;

        public NotificationsPanel( )
        {
            InitializeComponent( );

            _vm = new NotificationsViewModel( );
            DataContext = _vm;
        }

        public void EnsureInitialized( )
        {
            if( _vm.IsInitialized )
                return;

            // Initialization runs off the calling thread, so this method returns at once and the
            // caller cannot await it or see when it finishes.
            Task.Run( async ( ) =>
            {
                try
                {
                    await _vm.Initialize( );
                }
                catch( Exception ex )
                {
                    Log.Error( ex, "unhandled exception" );

                    // The catch block runs on a thread-pool thread, so the message box is shown
                    // through this control's Dispatcher on the UI thread.
                    Dispatcher.Invoke( ( ) =>
                    {
                        System.Windows.MessageBox.Show( Resourses.locales.Locale.SomethingWentWrong );;
                    } );
                }
            } );
        }

        public void AddUnreadNotification( RallezaRegularNotificationApiModel notification )
        {
            try
            {
                if( !_vm.IsInitialized )
                    return;

                _vm.AddUnreadNotification( notification );
            }
            catch( Exception ex )
            {
                Log.Error( ex, "Unhandled exception" );
            }
        }

        public void ResetToUninitialized()
        {
            try
            {
                if (!_vm.IsInitialized)
                    return;

                RallezaAppDispatcher.Invoke(() =>
                {
                    _vm.ResetToDefaultState();
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "unhandled exception");
            }
        }

        #region Service scroll

        private void ListBox_PreviewMouseWheel( object sender, MouseWheelEventArgs e )
        {
            // An event that another handler has already taken is left alone.
            if( e.Handled )
                return;

            // Marking the event handled stops the list from scrolling itself; an equivalent wheel
            // event with the same delta is raised on the outer ScrollViewer, so the whole panel
            // scrolls instead.
            e.Handled = true;

            var eventArg = 
                new MouseWheelEventArgs( e.MouseDevice, e.Timestamp, e.Delta ) 
                    { RoutedEvent = MouseWheelEvent, Source = sender };

            ScrollViewer.RaiseEvent( eventArg );
        }              

        #endregion
   }
}
