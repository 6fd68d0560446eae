/*
 * A BasePacket built from a string, whose GetData override returns the inherited Data property
 * unchanged.
 */
using System.ServiceModel;
using WelbeLio.WcfHelper;
using Solution.Types;
using System.ComponentModel.Composition;

namespace Solution.ServiceCore.Inferfaces
{
    public class SearchDataPacket : BasePacket
    {
        public SearchDataPacket(string data) : base(data) { }

        public override string GetData()
        {
            return Data;
        }
    }
}
