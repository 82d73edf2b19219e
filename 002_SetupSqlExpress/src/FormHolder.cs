/*
 * Creates one instance of each of the five wizard forms and then points every form's holder field
 * back at this object. Each form can then reach any other form through this shared holder, and
 * each form already exists by the time the back-references are set.
 */
namespace SetupSqlExpress
{
    public class FormHolder
    {
        public IntroForm introForm;
        public SAPasswordBox saPasswordForm;
        public InstallingForm installingForm;
        public DownloadForm downloadForm;
        public AlreadyInstalledForm alreadyInstalledForm;

        public FormHolder()
        {
            introForm = new IntroForm();
            saPasswordForm = new SAPasswordBox();
            installingForm = new InstallingForm();
            downloadForm = new DownloadForm();
            alreadyInstalledForm = new AlreadyInstalledForm();

            introForm.holder = this;
            saPasswordForm.holder = this;
            installingForm.holder = this;
            downloadForm.holder = this;
            alreadyInstalledForm.holder = this;
        }
    }
}
