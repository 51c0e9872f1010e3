using System;
using System.Collections.Generic;
using VirtualController;

namespace DRAVEVIO.Robotics.Dcl.Internal
{
	/// <summary>
	/// A change that the event server delivers: the subscription's URL and the new data.
	/// </summary>
	public class EventServerMsg
	{
		private string _url;
		private string _data;

		/// <summary>The URL of the subscription</summary>
		public string Url
		{
			get { return _url; }
		}

		/// <summary>The data of the change</summary>
		public string Data
		{
			get { return _data; }
		}

		internal EventServerMsg(string url, string data)
		{
			_url = url;
			_data = data;
		}
	}

	/// <summary>
	/// Signature for the handlers of a subscription.
	/// </summary>
	internal delegate void EventServerHandler(EventServerMsg msg);

	/// <summary>
	/// A subscription to the changes of a property of an object on the controller.
	/// </summary>
	internal class DataSubscription
	{
		private string _url;
		private string _property;
		private EventServerHandler _handler;
		internal int Id;

		/// <summary>
		/// Creates a subscription; the event server starts it.
		/// </summary>
		/// <param name="url">The object's URL</param>
		/// <param name="property">The property whose changes are asked for</param>
		/// <param name="options">Options of the request</param>
		/// <param name="enabled">True to deliver the changes</param>
		/// <param name="handler">Called with each change</param>
		/// <param name="cookie">The caller's own value</param>
		internal DataSubscription(string url, string property, string options, bool enabled, EventServerHandler handler, uint cookie)
		{
			_url = url;
			_property = property;
			_handler = handler;
		}

		internal string Url
		{
			get { return _url; }
		}

		internal string Property
		{
			get { return _property; }
		}

		internal EventServerHandler Handler
		{
			get { return _handler; }
		}
	}

	/// <summary>
	/// Subscribes to changes on the controller.
	/// </summary>
	internal class EventServer : IDisposable
	{
		private List<DataSubscription> _subscriptions = new List<DataSubscription>();

		private EventServer()
		{
		}

		/// <summary>
		/// Creates an event server client.
		/// </summary>
		internal static EventServer CreateEventServer()
		{
			return new EventServer();
		}

		/// <summary>
		/// Asks the controller for the subscription's changes; each calls its handler with a
		/// message for its URL. A negative return code is thrown.
		/// </summary>
		internal void Subscribe(ref DataSubscription subscription)
		{
			DataSubscription ds = subscription;
			int id;
			CmdServer.Check(Controller.Subscribe(ds.Url, ds.Property, delegate(string data)
			{
				ds.Handler(new EventServerMsg(ds.Url, data));
			}, out id));
			ds.Id = id;
			lock (_subscriptions)
				_subscriptions.Add(ds);
		}

		/// <summary>
		/// Ends a subscription.
		/// </summary>
		internal void Unsubscribe(DataSubscription subscription)
		{
			Controller.Unsubscribe(subscription.Id);
			lock (_subscriptions)
				_subscriptions.Remove(subscription);
		}

		/// <summary>
		/// Ends the subscriptions still running.
		/// </summary>
		public void Dispose()
		{
			lock (_subscriptions)
			{
				foreach (DataSubscription ds in _subscriptions)
					Controller.Unsubscribe(ds.Id);
				_subscriptions.Clear();
			}
		}
	}
}
