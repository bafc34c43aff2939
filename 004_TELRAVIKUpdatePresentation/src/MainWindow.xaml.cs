/*
 * Hosts the update pages as this window's Content, resolving them from App.Container and caching
 * one instance per type in _pages, so a page shown again is reused. Each page shown that
 * implements IWindow is given this window. The constructor shows IUpdatePage first, which needs
 * App.Container to be set already.
 */
using Unity;
using TELRAVIK.Update.Presentation.Pages;
using TELRAVIK.Update.Presentation.Pages.Implementation;
using TELRAVIK.Update.Presentation.Util;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using System.ComponentModel;
using Microsoft.Win32;

namespace TELRAVIK.Update.Presentation
{
    public partial class MainWindow : Window
    {
        IDictionary<Type, object> _pages;
        public MainWindow()
        {

            _pages = new Dictionary<Type, object>();
            InitializeComponent();
            SetContent<IUpdatePage>();

        }

        public T SetContentFormPage<T>()
        {
            T result = SetContent<T>();
            PageUtil.SetButtonEnable(true, Content);
            return result;
        }      

        public object SetContentListPage(Type type)
        {
            object result = null;           
            // The key here is the requested type itself, so a cached page is found without
            // resolving a new one.
            if (_pages.ContainsKey(type))
            {
                result = _pages[type];
            }
            else
            {
                result = App.Container.Resolve(type);
                _pages.Add(type, result);
            }
            Content = result;

            if (result is IWindow)
            {
                (result as IWindow).SetMainWindow(this);
            }

            return result;
        }
        public T SetContent<T>()
        {
            T result = App.Container.Resolve<T>();
            // The key is the resolved concrete type, so each call resolves a fresh instance and
            // drops it when that type is already cached.
            Type type = result.GetType();
            if (_pages.ContainsKey(type))
            {
                result = (T)_pages[type];
            }
            else
            {
                _pages.Add(type, result);
            }
             Content = result;

             if (Content is IWindow)
             {
                    (Content as IWindow).SetMainWindow(this);
             }
            return result;

        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling every close request routed here keeps the main window open.
            e.Cancel = true;
        }
    }
}
