/*
 * Holds one status element of a status segment: bank code, text, parameters and the element it
 * refers to; setting Code also derives IntCode and Status.
 */
using System;


namespace Mibelix.Syleno.Hbci
{
    public class MibelixStatusElement
    {
        private string m_Code;

        public string BezugsElement { get; set; }

        public string Text { get; set; }

        public string Params { get; set; }

        public Elements ErrorElement { get; set; }

        public int IntCode { get; set; }

        public MibelixHbciStatus Status { get; set; }    // aufgrund vom Code ermittelt

        /// <summary>
        /// Below 1000 gives Success, 3938 Error (checked before the 9000 limit), below 9000
        /// Warning, otherwise Error. Example: "0010" gives 10 and Success. A code int.Parse rejects
        /// keeps its string but gets IntCode 0 and Error.
        /// </summary>
        public string Code
        {
            get { return this.m_Code; }
            set
            {
                try
                {
                    this.m_Code = value;
                    this.IntCode = int.Parse(value);
                    
                    if (this.IntCode < 1000)
                    {
                        this.Status = MibelixHbciStatus.Success;
                    }
                    else if (this.IntCode == 3938)
                    {
                        this.Status = MibelixHbciStatus.Error;
                    }
                    else if (this.IntCode < 9000)
                    {
                        this.Status = MibelixHbciStatus.Warning;
                    }
                    else
                    {
                        this.Status = MibelixHbciStatus.Error;
                    }
                }
                catch (Exception)
                {
                    this.IntCode = 0;
                    this.Status = MibelixHbciStatus.Error;
                }
            }
        }
    }
}
