/*
 * Shows a user's avatar either as a picture loaded from AvatarUrl or, as a fallback, as the
 * initials of UserName on a background color from AvatarColorGenerator. The constructor and the
 * change callbacks of both dependency properties all go through Refresh. Refresh takes the picture
 * path for a non-empty URL, and the initials path otherwise or when an error occurs. Loaded
 * bitmaps are kept in a static per-URL cache shared by all instances. A failed download reverts to
 * the initials only if the failed image is still displayed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ralleza.Windows.Core.Services;
using Serilog;

namespace Ralleza.Windows
{
    /// <summary>
    ///     Interaction logic for UserAvatar.xaml
    /// </summary>
    public partial class UserAvatar : UserControl
    {
        /// <summary>
        /// Both change callbacks call Refresh, so setting either property redraws the avatar; the
        /// default of null leads to the initials view.
        /// </summary>
        public static readonly DependencyProperty UserNameProperty = DependencyProperty.Register( "UserName",
            typeof(string), typeof(UserAvatar), new FrameworkPropertyMetadata( null, OnNameChanged ) );

        public static readonly DependencyProperty AvatarUrlProperty = DependencyProperty.Register( "AvatarUrl",
            typeof(string), typeof(UserAvatar), new FrameworkPropertyMetadata( null, OnAvatarUrlChanged ) );

        public UserAvatar( )
        {
            InitializeComponent( );

            // Calling Refresh here gives a new control the initials view before any binding sets
            // its properties.
            Refresh( );
        }

        public string UserName
        {
            get => (string)GetValue( UserNameProperty );
            set => SetValue( UserNameProperty, value );
        }

        public string AvatarUrl
        {
            get => (string)GetValue( AvatarUrlProperty );
            set => SetValue( AvatarUrlProperty, value );
        }

        private static void OnNameChanged( DependencyObject src, DependencyPropertyChangedEventArgs e )
        {
            if( !( src as UserAvatar is { } avatar ) )
                return;

            avatar.Refresh( );
        }

        private static void OnAvatarUrlChanged( DependencyObject src, DependencyPropertyChangedEventArgs e )
        {
            if( !( src as UserAvatar is { } avatar ) )
                return;

            avatar.Refresh( );
        }

        private void Refresh( )
        {
            try
            {
                // A null or empty URL goes straight to the initials; an exception thrown while
                // building the picture is logged and also falls through to the initials.
                if( !string.IsNullOrEmpty( AvatarUrl ) )
                {
                    TrySetPictureAvatar( );
                    return;
                }
            }
            catch( Exception ex )
            {
                Log.Error( ex, "Set url avatar failed" );
            }

            SetUserNameAvatar( );
        }

        private void TrySetPictureAvatar( )
        {
            AvatarWithPicture.Visibility = Visibility.Visible;
            AvatarWithName.Visibility = Visibility.Collapsed;

            // Only a non-null cache entry is reused; a null entry falls through to building a
            // fresh BitmapImage below.
            if( AvatarsCache.Contains( AvatarUrl ) )
            {
                var cachedAvatar = AvatarsCache.Get( AvatarUrl );
                if( cachedAvatar is not null )
                {
                    AvatarWithPictureBackground.ImageSource = cachedAvatar;
                    return;
                }
            }

            var bmp = new BitmapImage( );
            bmp.BeginInit( );
            // OnLoad reads the whole image into memory once it is loaded, and IgnoreImageCache
            // makes WPF fetch the URI again instead of using its own internal image cache, so any
            // sharing between controls comes from AvatarsCache.
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.CreateOptions = BitmapCreateOptions.IgnoreColorProfile | BitmapCreateOptions.IgnoreImageCache;
            bmp.UriSource = new Uri( AvatarUrl, UriKind.RelativeOrAbsolute );
            // A failed download empties the cache entry, so the URL is tried again next time, and
            // the initials are shown instead.
            var url = AvatarUrl;
            bmp.DownloadFailed += ( _, __ ) =>
            {
                AvatarsCache.Add( url, null );
                // This check skips the fallback when the control has since moved on to another
                // image, so a late failure does not replace a newer avatar.
                if( AvatarWithPictureBackground.ImageSource == bmp )
                    SetUserNameAvatar( );
            };
            bmp.EndInit( );

            // The bitmap is cached before its download completes, so other avatars with the same
            // URL share the same in-flight image.
            AvatarsCache.Add( AvatarUrl, bmp );
            AvatarWithPictureBackground.ImageSource = bmp;
        }

        private void SetUserNameAvatar( )
        {
            try
            {
                AvatarWithPicture.Visibility = Visibility.Collapsed;
                AvatarWithName.Visibility = Visibility.Visible;

                if( AvatarWithPictureBackground.ImageSource != null )
                    AvatarWithPictureBackground.ImageSource = null;

                UserNameTextBlock.Text = GetInitialis( UserName );

                var color = AvatarColorGenerator.Generate( UserName );
                AvatarWithName.Background = new SolidColorBrush( color );
            }
            catch( Exception ex )
            {
                Log.Error( ex, "Failed to set user name avatar {UserName}", UserName );
            }
        }

        /// <summary>
        /// Upper-cases the name, splits it on spaces while dropping empty entries, and takes the
        /// first letter of each of the first two words: "red fox den" gives "RF", "red" gives "R",
        /// and null or whitespace-only input gives an empty string.
        /// </summary>
        private string GetInitialis( string userName )
        {
            try
            {
                if( string.IsNullOrEmpty( userName ) )
                    return string.Empty;

                if( string.IsNullOrWhiteSpace( userName ) )
                    return string.Empty;

                var splitedUsernames = userName.ToUpper( ).Split( new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
                if( splitedUsernames.Length == 1 )
                    return splitedUsernames[ 0 ][ 0 ].ToString( );

                return splitedUsernames[ 0 ][ 0 ] + splitedUsernames[ 1 ][ 0 ].ToString( );
            }
            catch( Exception ex )
            {
                Log.Error( ex, "GetInitials failed" );
                return string.Empty;
            }
        }

        /// <summary>
        /// Holds bitmaps in one process-wide store keyed by URL, shared by every UserAvatar and
        /// never pruned. Add overwrites an existing key, and Get returns null both for a missing
        /// key and for a stored null.
        /// </summary>
        private static class AvatarsCache
        {
            private static readonly Dictionary<string, BitmapImage> _cache = new( );

            public static bool Contains( string key )
            {
                return _cache.ContainsKey( key );
            }

            public static void Add( string key, BitmapImage bmp )
            {
                if( Contains( key ) )
                {
                    _cache[ key ] = bmp;
                    return;
                }

                _cache.Add( key, bmp );
            }

            public static BitmapImage Get( string key )
            {
                if( !Contains( key ) )
                    return null;

                return _cache[ key ];
            }
        }
    }
}
