using System.ComponentModel.Composition;
using System.Linq;
using ContactAndSupportAPI;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.PubSub;

namespace ContactAndSupportPL.ViewModel
{
    /// <summary>
    /// Backs the contact pages and the About tiles. The contacts come from the business part and
    /// are read again once it announces that loading has finished. In the MyPELVOVAN section the
    /// item with Id "Manual" is the manual, the one with Id "Other" the registration, and any other
    /// the warranty.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ContactAndSupportViewModel : BaseViewModel
    {
        private readonly IContactAndSupport _contactAndSupport;
        private ContactInformation _contactAndSupportInfo;
        private ContactType _contactViewType;

        [ImportingConstructor]
        public ContactAndSupportViewModel(IContactAndSupport contactAndSupport)
        {
            _contactAndSupport = contactAndSupport;
            _contactAndSupportInfo = _contactAndSupport.GetContactInformation();
            CrossModuleCommunication<LoadContactsInfoParametersXME>.Subscribe(ContactsLoaded);
        }

        public ContactType ContactViewType
        {
            get { return _contactViewType; }
            set { Set("ContactViewType", ref _contactViewType, value); }
        }

        public ContactInformation ContactAndSupportInfo
        {
            get { return _contactAndSupportInfo; }
            private set { Set("ContactAndSupportInfo", ref _contactAndSupportInfo, value); }
        }

        public Contact MyVAIOManualContact
        {
            get { return FindMyPELVOVAN(ContactId.Manual); }
        }

        public Contact MyVAIOOtherContact
        {
            get { return FindMyPELVOVAN(ContactId.Other); }
        }

        public Contact MyVAIOWarrantyContact
        {
            get { return FindMyPELVOVAN(ContactId.Unknown); }
        }

        public bool ExecuteContactAction(Contact contact)
        {
            return _contactAndSupport.ExecuteContactAction(contact);
        }

        public void LaunchManual()
        {
            Contact manual = MyVAIOManualContact;
            if (manual != null)
                ExecuteContactAction(manual);
        }

        private Contact FindMyPELVOVAN(ContactId id)
        {
            if (ContactAndSupportInfo == null || ContactAndSupportInfo.MyPELVOVAN == null)
                return null;
            return ContactAndSupportInfo.MyPELVOVAN.FirstOrDefault(c => c.ContactId == id);
        }

        private void ContactsLoaded(LoadContactsInfoParametersXME xme)
        {
            if (xme.EventTarget == "contactsinfoloaded")
                ContactAndSupportInfo = _contactAndSupport.GetContactInformation();
        }
    }
}
