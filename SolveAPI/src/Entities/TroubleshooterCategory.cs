/*
 * Names a top-level troubleshooter category; its constructor-given name is its only data.
 */
namespace SolveAPI.Entities
{
    public class TroubleshooterCategory
    {
        public TroubleshooterCategory(string name)
        {
            this.Name = name;
        }

        public string Name
        {
            get;
            set;
        }
    }
}
