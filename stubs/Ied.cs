// Stand-in for an IED, a protection relay on a SPA bus. It answers each read and write of a
// communication session from its own state: its type designation, open password, parameters,
// open/closed state and the copy stored in its non-volatile memory.
using System;
using System.Collections.Generic;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;

namespace Stubs
{
    public class Ied
    {
        private static Dictionary<IPCMNavigatorStructureObject, Ied> attached = new Dictionary<IPCMNavigatorStructureObject, Ied>();

        public string Type;
        public int Password;
        public bool IsOpen;
        public bool Answers = true;
        public Dictionary<string, object> Parameters = new Dictionary<string, object>();
        public Dictionary<string, object> Stored = new Dictionary<string, object>();

        public Ied(string type, int password)
        {
            Type = type;
            Password = password;
        }

        /// <summary>Puts the IED on the line of the plant-structure object: sessions opened on it reach this IED.</summary>
        public void AttachTo(IPCMNavigatorStructureObject nso)
        {
            lock (attached) attached[nso] = this;
        }

        public static Ied AttachedTo(IPCMNavigatorStructureObject nso)
        {
            Ied ied;
            lock (attached) attached.TryGetValue(nso, out ied);
            return ied;
        }

        /// <summary>Ready when done (a read fills Value), Refused when the IED says no, CommunicationError when it gives no answer.</summary>
        public ParameterJobStatus Handle(PCMParameterDescription description, bool write)
        {
            lock (this)
            {
                if (!Answers)
                    return ParameterJobStatus.CommunicationError;
                // A leading channel number "0" or "00" addresses the IED itself.
                string address = description.Name.TrimStart('0');
                if (!write)
                {
                    if (address == "F")
                        description.Value = Type;
                    else if (Parameters.ContainsKey(address))
                        description.Value = Parameters[address];
                    else
                        return ParameterJobStatus.Refused;
                    return ParameterJobStatus.Ready;
                }
                int number;
                bool isNumber = int.TryParse(Convert.ToString(description.Value), out number);
                if (address == "V160")
                {
                    if (!isNumber || number != Password)
                        return ParameterJobStatus.Refused;
                    IsOpen = true;
                }
                else if (address == "V161")
                    IsOpen = false;
                else if (address == "V151")
                {
                    if (!IsOpen || number != 1)
                        return ParameterJobStatus.Refused;
                    Stored = new Dictionary<string, object>(Parameters);
                }
                else if (IsOpen && Parameters.ContainsKey(address))
                    Parameters[address] = description.Value;
                else
                    return ParameterJobStatus.Refused;
                return ParameterJobStatus.Ready;
            }
        }
    }
}
