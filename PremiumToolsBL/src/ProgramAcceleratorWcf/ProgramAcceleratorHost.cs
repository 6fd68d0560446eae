/*
 * Hosts ProgramAccelerator for IProgramOptimizer. The constructor raises the data contract
 * serializer's MaxItemsInObjectGraph to Constants.MAX_WCF_DATA_SIZE for each contract operation
 * whose name starts with "OnImage", so the image callbacks can carry large bitmaps.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using WelbeLio.WcfHelper;
using PELVOVANIntegrations.Tools;
using System.ServiceModel.Description;

namespace PremiumToolsBL.ProgramAcceleratorWcf
{
    public class ProgramAcceleratorHost: AbstractWcfHost<ProgramAccelerator, IProgramOptimizer>
    {
        public ProgramAcceleratorHost()
        {           
            // Matching by name prefix covers OnImageChanged, OnImageComplete and any other
            // operation named the same way.
            var imageOperations = EndPoint.Contract.Operations.Where(op => op.Name.StartsWith("OnImage"));
            foreach (OperationDescription opDescription in imageOperations)
            {
                DataContractSerializerOperationBehavior dataContractBehavior =
                    opDescription.Behaviors.Find<DataContractSerializerOperationBehavior>()
                    as DataContractSerializerOperationBehavior;
                dataContractBehavior.MaxItemsInObjectGraph = Constants.MAX_WCF_DATA_SIZE;
            }
            
        }
    }
}
