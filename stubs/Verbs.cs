// Stand-in for the host's menu verbs: the host shows them in the plant-structure menu and raises
// Popup when a verb's submenu opens and Click when the user picks a verb.
using System;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Utility.Collections;

namespace DRAVEVIO.PCM
{
    public delegate void PCMVerbEventHandler(object sender, PCMVerbEventArgs e);

    public class PCMVerbEventArgs : EventArgs
    {
        public PCMVerbEventArgs(IPCMNavigatorStructureObject nso) { Nso = nso; }

        public IPCMNavigatorStructureObject Nso { get; private set; }
    }

    public class PCMVerb
    {
        public PCMVerb(string text)
        {
            Text = text;
            PCMVerbs = new PCMVerbCollection();
        }

        public string Text { get; private set; }
        public bool Checked { get; set; }
        public PCMVerbCollection PCMVerbs { get; private set; }

        public event PCMVerbEventHandler Click;
        public event PCMVerbEventHandler Popup;

        public void RaisePopup(IPCMNavigatorStructureObject nso)
        {
            if (Popup != null) Popup(this, new PCMVerbEventArgs(nso));
        }

        public void RaiseClick(IPCMNavigatorStructureObject nso)
        {
            if (Click != null) Click(this, new PCMVerbEventArgs(nso));
        }
    }
}

namespace DRAVEVIO.PCM.Utility.Collections
{
    public class PCMVerbCollection : System.Collections.ArrayList
    {
    }
}
