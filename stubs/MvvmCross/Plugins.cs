// Replacement of the MvvmCross Visibility and Messenger plugins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MvvmCross.Converters;

namespace MvvmCross.Plugin.Visibility
{
	public enum MvxVisibility
	{
		Visible,
		Collapsed,
		Hidden
	}

	/// <summary>The platform turns MvxVisibility into its own visibility value.</summary>
	public interface IMvxNativeVisibility
	{
		object ToNative(MvxVisibility visibility);
	}

	/// <summary>Visible for true, a non-empty string, non-zero or another non-null object; else Collapsed (native when IMvxNativeVisibility is registered).</summary>
	public class MvxVisibilityValueConverter : IMvxValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var visible = value switch
			{
				null => false,
				bool b => b,
				string s => s.Length > 0,
				IConvertible c when value.GetType().IsPrimitive => c.ToDouble(culture) != 0,
				_ => true
			};
			var visibility = visible ? MvxVisibility.Visible : MvxVisibility.Collapsed;
			return Mvx.IoCProvider.TryResolve<IMvxNativeVisibility>(out var native) ? native.ToNative(visibility) : visibility;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => MvvmCross.Binding.MvxBindingConstant.UnsetValue;
	}
}

namespace MvvmCross.Plugin.Messenger
{
	public abstract class MvxMessage
	{
		protected MvxMessage(object sender) => Sender = sender ?? throw new ArgumentNullException(nameof(sender));

		public object Sender { get; }
	}

	public sealed class MvxSubscriptionToken : IDisposable
	{
		private Action _unsubscribe;

		internal MvxSubscriptionToken(Action unsubscribe) => _unsubscribe = unsubscribe;

		public void Dispose()
		{
			_unsubscribe?.Invoke();
			_unsubscribe = null;
		}
	}

	public interface IMvxMessenger
	{
		MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
		void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
	}

	/// <summary>Delivers synchronously to subscribers of the message type or a base type; disposing the token unsubscribes.</summary>
	public class MvxMessengerHub : IMvxMessenger
	{
		/// <summary>
		/// Subscriptions are held by strong references until their token is disposed; the MvvmCross
		/// hub holds them weakly by default, so there a subscription whose token is collected ends.
		/// </summary>
		private readonly List<(Type Type, Action<MvxMessage> Deliver)> _subscriptions = new List<(Type, Action<MvxMessage>)>();

		public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
		{
			var entry = (typeof(TMessage), (Action<MvxMessage>)(m => deliveryAction((TMessage)m)));
			lock (_subscriptions)
				_subscriptions.Add(entry);
			return new MvxSubscriptionToken(() => { lock (_subscriptions) _subscriptions.Remove(entry); });
		}

		public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
		{
			List<Action<MvxMessage>> targets;
			lock (_subscriptions)
				targets = _subscriptions.Where(s => s.Type.IsInstanceOfType(message)).Select(s => s.Deliver).ToList();
			targets.ForEach(deliver => deliver(message));
		}
	}
}
