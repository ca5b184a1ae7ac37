/*
 * Subscribes one handler object to a MessageBus, publishes an Order and an item list, and checks
 * that each reaches its own handler. After Unsubscribe, further messages of both types no longer
 * arrive.
 */
using System.Collections.Generic;
using Hellang.MessageBus;
using SymeVik.Model;
using Xunit;

namespace SymeVik.Tests
{
    public class MessageBusTests
    {
        /// <summary>Subscribes and handles as Views/CustomerDisplay does.</summary>
        class Display : IHandle<Order>, IHandle<List<OrderItemView>>
        {
            public Order Order;
            public List<OrderItemView> Items;

            [HandleOnUIThread]
            public void Handle(Order order)
            {
                Order = order;
            }

            public void Handle(List<OrderItemView> items)
            {
                Items = items;
            }
        }

        [Fact]
        public void RegisterMessagesReachTheCustomerDisplayUntilItUnsubscribes()
        {
            var marshalled = 0;
            var display = new Display();
            // The bus hands UI-thread work to this action. Running it inline keeps delivery
            // synchronous for the asserts, and the counter shows how many handlers were
            // marshalled.
            var bus = new MessageBus(action => { marshalled++; action(); });
            bus.Subscribe(display);

            // As SalesRegisterViewModel.DisplayCustomerScreen publishes.
            var order = new Order { Total = 9.45m };
            var list = new List<OrderItemView> { new OrderItemView { Name = "Green Tea" } };
            bus.Publish(order);
            bus.Publish(list);

            Assert.Same(order, display.Order);
            Assert.Same(list, display.Items);
            // Only the Order handler is marked to run on the UI thread.
            Assert.Equal(1, marshalled);

            bus.Unsubscribe(display);
            bus.Publish(new Order());
            bus.Publish(new List<OrderItemView>());
            // Messages published after unsubscribing are not delivered, so the fields still hold
            // the first instances.
            Assert.Same(order, display.Order);
            Assert.Same(list, display.Items);
        }
    }
}
