/*
 * A one-way search request: the caller sends search terms and gets no reply.
 */
using System.ServiceModel;

namespace Solution.ServiceCore.ServiceInterface
{
    [ServiceContract]
    public interface ISearchServiceContract
    {
        [OperationContract(IsOneWay = true)]
        void SearchPacket(string searchTerms);
    }
}
