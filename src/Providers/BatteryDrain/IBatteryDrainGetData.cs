/*
 * Reports whether extraction succeeded and returns the battery drain records through the out list.
 */
using System.Collections.Generic;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.BatteryDrain;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.BatteryDrain
{
    public interface IBatteryDrainGetData
    {
        bool ExtractDrainData(out List<BatteryDrainDataClass> newPayLoadGenList);
    }
}
