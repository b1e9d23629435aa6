/*
 * MvvmCross view-model request that also carries a list of earlier requests as a navigation stack.
 * The list starts empty rather than null, and both constructors pass through to the base request.
 */
using System.Collections.Generic;
using MvvmCross.ViewModels;

namespace LorreVo.Core.Models
{
    public class ViewModelInstanceWithNavigationStackRequest : MvxViewModelInstanceRequest
    {
        public ViewModelInstanceWithNavigationStackRequest(IMvxViewModel viewModelInstance)
            : base(viewModelInstance)
        {
        }

        public ViewModelInstanceWithNavigationStackRequest(System.Type viewModelType)
            : base(viewModelType)
        {
        }

        public List<MvxViewModelInstanceRequest> NavigationStack { get; set; } = new List<MvxViewModelInstanceRequest>();
    }
}
