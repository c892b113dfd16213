/*
 * Prism module for the events view. Its static AddEventsRegions scans the module list of the IC
 * document and registers EventsView into one region per events module.
 */
using CommonModule;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml;
using Xceed.Wpf.Toolkit;

namespace EventsModule
{
    public class EventsModule1 : IModule
    {

        /// <summary>
        /// Regions are registered on this static RegionManager created here; the constructor does
        /// not keep the manager it receives.
        /// </summary>
        private static readonly IRegionManager regionManager = new RegionManager();
        public static int ModelCounter = 0;
        public static List<EventsModel> EventsModels = new List<EventsModel>();

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {

        }
        public EventsModule1(IRegionManager regionManager)
        {

        }

        /// <summary>
        /// The plain Events node goes to "EventsRegion". Every other name containing "Events",
        /// except those containing "BarEvents", gets "EventsRegion_0", "EventsRegion_1" and so on
        /// in document order.
        /// </summary>
        public static void AddEventsRegions()
        {
            int j = 0;
            foreach (XmlNode CurrentModule in ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules"))
            {
                if (CurrentModule.Name == "Events")
                {
                    regionManager.RegisterViewWithRegion("EventsRegion", typeof(EventsView));
                }
                else if (CurrentModule.Name.Contains("Events") && !CurrentModule.Name.Contains("BarEvents"))
                {
                    regionManager.RegisterViewWithRegion("EventsRegion_" + j.ToString(), typeof(EventsView));
                    j++;
                }

            }  
        }

    }
}
