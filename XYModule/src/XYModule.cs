/*
 * Prism module that keeps, in static fields, the XYModel list and the counter shared with every
 * XYView. AddXYRegions walks the Modules children of the current IC document and registers an
 * XYView for each XY node into a region. Each view then creates and sets up its own model.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CommonModule;

namespace XYModule
{ 
    public class XYModule : IModule
    {     
        public static List<XYModel> XYModels = new List<XYModel>();
        public static int ModelCounter = 0;

        static readonly IRegionManager regionManager = new RegionManager();
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
          
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {           
           
        }

        public static void AddXYRegions()
        {
            int counter = 0;
            foreach (XmlNode moduleNode in ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules"))
            {
                if(moduleNode.Name == "XY")
                {
                    // The plain XY node goes into XYRegion. Every other node whose name contains
                    // XY gets a numbered region XYRegion_0, XYRegion_1 and so on, in document
                    // order.
                    regionManager.RegisterViewWithRegion("XYRegion", typeof(XYView));
                }
                else if (moduleNode.Name.Contains("XY"))
                {
                    regionManager.RegisterViewWithRegion("XYRegion_"+counter.ToString(), typeof(XYView));
                    counter++;
                }
            }
        }

        public XYModule(IRegionManager regionManager)
        {
           
        }
    }
}
