/*
 * Extends the MvvmCross navigation service so that a whole back stack of view models can be built
 * and shown in one navigation. NavigateWithNewStack takes an ordered map from view model type to
 * parameter and loads each entry through InitRequest. It keeps all but the last as the request's
 * NavigationStack and navigates to the last one. The first entry gets a copy of the presentation
 * values marked as the root view.
 */
using MvvmCross.Core;
using MvvmCross.Navigation;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.ViewModels;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Models;
using LorreVo.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LorreVo.Core.Services
{
    public class DeepNavigationService : MvxNavigationService, IDeepNavigationService
    {
        public DeepNavigationService(IMvxNavigationCache navigationCache, IMvxViewModelLoader viewModelLoader)
            : base(navigationCache, viewModelLoader)
        {
        }
        /// <summary>
        /// Loads one view model with or without a parameter. Parameterized entries call this method
        /// by reflection, so its name and generic signature must stay as they are.
        /// </summary>
        private MvxViewModelInstanceRequest InitRequest<TParameter>(Type viewModelType, TParameter param, IMvxBundle presentationBundle)
        {
            var request = new ViewModelInstanceWithNavigationStackRequest(viewModelType)
            {
                PresentationValues = presentationBundle?.SafeGetData()
            };

            request.ViewModelInstance = param == null
                ? ViewModelLoader.LoadViewModel(request, null, null)
                : ViewModelLoader.LoadViewModel(request, param, null, null);
            return request;
        }

        public async Task<bool> NavigateWithNewStack(IDictionary<Type, Object> viewModels, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            // A null or empty map returns false without navigating.
            if (viewModels == null || viewModels.Count == 0)
            {
                return false;
            }

            // ToDictionary copies the presentation values, so adding the root flag leaves the
            // caller's bundle unchanged.
            var root = new MvxBundle(presentationBundle?.SafeGetData()?.ToDictionary(k => k.Key, v => v.Value));
            root.Data.Add(Helpers.Constants.IsRootView, true.ToString());

            // The last key in enumeration order is the page that is shown. With a single entry it
            // is also the root, so it gets the root-marked values.
            var viewModelRequest = new ViewModelInstanceWithNavigationStackRequest(viewModels.LastOrDefault().Key)
            {
                PresentationValues = viewModels.Count == 1 ? root?.SafeGetData() : presentationBundle?.SafeGetData()
            };

            var keys = viewModels.Keys;
            for (int i = 0; i < viewModels.Count; i++)
            {
                var type = keys.ElementAt(i);
                // Index 0 receives the root-marked bundle, and each later entry receives the
                // caller's bundle.
                var bundle = i == 0 ? root : presentationBundle;

                if (viewModels[type] == null)
                {
                    viewModelRequest.NavigationStack.Add(InitRequest<object>(type, null, bundle));
                }
                else
                {
                    // Closes InitRequest over the parameter's runtime type so the typed
                    // LoadViewModel overload runs. For example, a DashboardInfo value calls
                    // InitRequest<DashboardInfo>.
                    var genericVmRequest = (MvxViewModelInstanceRequest)this.GetType().GetMethod(nameof(InitRequest), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).MakeGenericMethod(viewModels[type].GetType()).Invoke(this, new object[] { type, viewModels[type], bundle });

                    viewModelRequest.NavigationStack.Add(genericVmRequest);
                }
            }

            // The last loaded instance becomes the target and is removed from the stack, leaving
            // only the pages beneath it. For example, three entries leave two in NavigationStack,
            // and the third is shown.
            viewModelRequest.ViewModelInstance = viewModelRequest.NavigationStack.Last().ViewModelInstance;
            viewModelRequest.NavigationStack.RemoveAt(viewModelRequest.NavigationStack.Count - 1);

            return await Navigate(viewModelRequest, viewModelRequest.ViewModelInstance, presentationBundle, cancellationToken).ConfigureAwait(false);
        }
    }
}
