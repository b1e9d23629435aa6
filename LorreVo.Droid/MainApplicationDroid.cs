/*
 * Android application class for MvvmCross; its constructor sets up the dialog library, turns on
 * whole-document drawing for WebViews and applies the main theme.
 */
using System;
using Android.App;
using Android.Runtime;
using Android.Webkit;
using MvvmCross.Platforms.Android.Views;
using Acr.UserDialogs;

namespace LorreVo.Droid
{
    [Application]
    [MetaData("com.google.firebase.messaging.default_notification_icon", Resource = "@drawable/ic_notification")]
    [UsesLibrary("org.apache.http.legacy", Required = false)]
    public class MainApplicationDroid : MvxAndroidApplication
    {
        public MainApplicationDroid(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            UserDialogs.Init(this);
            // Android requires this before any WebView is created; it lets a WebView draw content
            // outside its visible area, which the full-page PNG capture needs.
            WebView.EnableSlowWholeDocumentDraw();
            ApplicationContext?.SetTheme(Resource.Style.MainTheme);
        }
    }
}
