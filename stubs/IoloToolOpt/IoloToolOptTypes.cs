// Stand-in for the outside IoloToolOpt assembly: the tool option types its callers name.
namespace IoloToolOpt
{
    public enum IoloToolOptTypes
    {
        DefragScan
    }
}
