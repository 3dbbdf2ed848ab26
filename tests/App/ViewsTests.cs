/*
 * Reads NavigationService's private _viewTypes map, builds each view on the main thread, and
 * checks that its BindingContext is the paired view model type. The fixed count of 14 fails when a
 * pair is added or removed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Maui.Controls;
using Presentaion.MAUI.Services;
using Xunit;

namespace Tests.App
{
    public class ViewsTests
    {
        [Fact]
        public void EveryViewIsBuiltWithItsViewModelWired()
        {
            Screen.Launch();
            var pairs = (Dictionary<Type, Type>)typeof(NavigationService).GetField("_viewTypes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(new NavigationService());
            Assert.Equal(14, pairs.Count);
            foreach (var (viewModel, view) in pairs)
            {
                var built = Screen.OnMain(() => (BindableObject)Activator.CreateInstance(view));
                Assert.IsType(viewModel, built.BindingContext);
            }
        }
    }
}
