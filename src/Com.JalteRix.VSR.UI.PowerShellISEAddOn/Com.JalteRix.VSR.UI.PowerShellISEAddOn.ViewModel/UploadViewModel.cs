/*
 * Backs the upload dialog. It holds the script bytes and the editable name, tags and owner, and
 * its command sends them through PSScriptDataProvider.UploadNewScript. UploadSucceeded is raised
 * only when that call returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.JalteRix.VSR.UI.ClientModel;

namespace Com.JalteRix.VSR.UI.PowerShellISEAddOn.ViewModel
{
    /// <summary>
    /// The upload dialog: a new script for the library, with its name, tags and owning team.
    /// </summary>
    public class UploadViewModel : BaseViewModel
    {
        private readonly PSScriptDataProvider _provider;
        private readonly byte[] _data;

        public UploadViewModel(PSScriptDataProvider provider, string name, byte[] data)
        {
            _provider = provider;
            _data = data;
            Name = name;
            Tags = "";
            // The owner list starts with a RoleAssignment of ID 0 ahead of the admin teams. The
            // list is therefore never empty, so First() succeeds, and that ID 0 entry is the
            // preselected owner.
            Owners = new[] { new RoleAssignment { ID = 0 } }.Concat(provider.GetAdminTeams()).ToList();
            Owner = Owners.First();
            UploadCommand = new DelegateCommand<object>(async obj =>
            {
                if (await _provider.UploadNewScript(Name, _data, Tags, Owner.ID))
                    UploadSucceeded?.Invoke(this, EventArgs.Empty);
            });
        }

        public string Name { get; set; }
        public string Tags { get; set; }
        public List<RoleAssignment> Owners { get; private set; }
        public RoleAssignment Owner { get; set; }

        public DelegateCommand<object> UploadCommand { get; private set; }

        public event EventHandler UploadSucceeded;
    }
}
