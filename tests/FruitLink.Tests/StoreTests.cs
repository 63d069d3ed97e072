/*
 * Exercises the no-ads purchase through MyInAppStoreClass. The no-ads button appears after three
 * level starts. A declined purchase keeps the button and the banner. A paid purchase, handed in by
 * reflection, hides the banner and keeps ads off in a later launch on the same data. Tests that
 * need ads run inside AdsTests.Server("US").
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace FruitLink.Tests
{
    /// <summary>The no-ads purchase through MyInAppStoreClass and the store stand-in.</summary>
    public class StoreTests
    {
        /// <summary>Waits out the ads' start-up, then starts and leaves level 1 the given number of times.</summary>
        static string StartLevels(Launch launch, int times)
        {
            // Waits 30 seconds before opening the level map; returns the screens of every start
            // plus the main menu screen.
            launch.Run("wait 30", "click play");
            return AdsTests.Play(launch, times) + launch.Run("click main menu");
        }

        /// <summary>Test code alone plays the store answering paid: it hands the listener a completed purchase.</summary>
        static void StoreAnswersPaid(Launch launch)
        {
            Type storeClass = launch.Type("MyInAppStoreClass");
            object store = storeClass.GetField("Instance").GetValue(null);
            // The controller is a private field. Its products are looked up with WithID("noads"),
            // wrapped in a new PurchaseEventArgs and passed to ProcessPurchase.
            object controller = storeClass.GetField("_storeController", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(store);
            object products = controller.GetType().GetProperty("products").GetValue(controller);
            object product = products.GetType().GetMethod("WithID").Invoke(products, new object[] { "noads" });
            object purchase = Activator.CreateInstance(launch.Type("UnityEngine.Purchasing.PurchaseEventArgs"), product);
            storeClass.GetMethod("ProcessPurchase").Invoke(store, new[] { purchase });
        }

        [Fact]
        public void NoAdsButtonShowsAfterThreeStartsAndTheStoreAnswersUnpaid()
        {
            using (AdsTests.Server("US"))
            using (Launch launch = new Launch(Launch.NewData()))
            {
                // Starts count up within one launch: two starts show no button, and the third
                // does.
                Assert.DoesNotContain("[no-ads]", StartLevels(launch, 2));
                Assert.Contains("[no-ads]", StartLevels(launch, 1));
                string screen = launch.Run("click no-ads");
                // After the declined purchase, the button stays and the next level still shows the
                // banner.
                Assert.Contains("> store: purchase of noads failed: PaymentDeclined", screen);
                Assert.Contains("[no-ads]", screen);
                Assert.Contains("> ads: banner shown", launch.Run("click play", "click level 1"));
            }
        }

        [Fact]
        public void StoreItemWithAnUnknownIdLogsItsErrorAtStart()
        {
            using (Launch launch = new Launch(Launch.NewData()))
            {
                // A new GameObject gets a MyInAppStoreItemClass whose IndependentId is set to
                // "gems" before the next frame runs it.
                object item = Activator.CreateInstance(launch.Type("UnityEngine.GameObject"), "Item");
                object button = item.GetType().GetMethod("AddComponent", new[] { typeof(Type) }).Invoke(item, new object[] { launch.Type("MyInAppStoreItemClass") });
                button.GetType().GetField("IndependentId").SetValue(button, "gems");
                TextWriter error = Console.Error;
                StringWriter log = new StringWriter();
                // Console.Error is redirected only around the 0.1-second wait and restored in
                // finally, even if Run throws.
                Console.SetError(log);
                try
                {
                    launch.Run("wait 0.1");
                }
                finally
                {
                    Console.SetError(error);
                }
                Assert.Contains("no IndependentId=gems;", log.ToString());
            }
        }

        [Fact]
        public void PaidNoAdsTurnsAdsOffForGood()
        {
            string data = Launch.NewData();
            using (AdsTests.Server("US"))
            using (Launch launch = new Launch(data))
            {
                launch.Run("wait 30", "click play");
                AdsTests.Play(launch, 2);
                // After two starts, the third start shows a banner, which the paid purchase must
                // hide straight away.
                Assert.Contains("> ads: banner shown", launch.Run("click level 1"));
                StoreAnswersPaid(launch);
                Assert.Contains("> ads: banner hidden", launch.Run("show"));
                // The no-ads button is gone once the player is back at the main menu.
                Assert.DoesNotContain("[no-ads]", launch.Run("wait 1", "tap 540 960", "click pause", "click exit", "click main menu"));
            }
            using (Launch launch = new Launch(data))
            {
                // In a later launch on the same data, three starts show no banner, no interstitial
                // and no no-ads button.
                string screen = StartLevels(launch, 3);
                Assert.DoesNotContain("ads: banner shown", screen);
                Assert.DoesNotContain("ads: interstitial", screen);
                Assert.DoesNotContain("[no-ads]", screen);
            }
        }
    }
}
