/*
 * Holds boolean flags that state which operating modes, programming types, regulation
 * combinations, AC line settings and hardware features apply. Each flag is exposed as a property
 * that raises PropertyChanged under its own name. A new instance has every flag false except
 * OutputSense_Applicable, which the constructor sets to true. Most setters notify on every
 * assignment, but List_Ramp_Applicable notifies only when its value changes. No flag depends on
 * another, so callers set each one on its own; DeviceModel's constructor hands an instance to
 * DeviceModule.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class MiBEAMOptionParams : ObservableObject
    {
        /// <summary>
        /// Flags for the operating modes, read through the properties whose names end in
        /// _ModeApplicable.
        /// </summary>
        private bool source_ModeApplicable;
        private bool bidir_ModeApplicable;
        private bool eload_ModeApplicable;
        private bool batsim_ModeApplicable;
        private bool battest_ModeApplicable;
        private bool pvsim_ModeApplicable;

        /// <summary>
        /// These two fields back Voltage_ProgApplicable and Current_ProgApplicable; the property
        /// names do not match the field names.
        /// </summary>
        private bool volt_ProgTypeApplicable;
        private bool curr_ProgTypeApplicable;
        /// <summary>
        /// Each single and combined regulation flag has its own field. Setting CV_Applicable or
        /// CC_Applicable changes nothing about CVCC_Applicable, and no setter here updates another
        /// flag.
        /// </summary>
        private bool cv_Applicable;
        private bool cc_Applicable;
        private bool cp_Applicable;
        private bool cr_Applicable;
        private bool cv_ser_Applicable;
        private bool cvcc_Applicable;
        private bool cvcp_Applicable;
        private bool cccv_Applicable;
        private bool cccp_Applicable;
        private bool cpcc_Applicable;
        private bool cpcv_Applicable;
        private bool crcv_Applicable;
        private bool crcc_Applicable;
        /// <summary>
        /// The ACInputLine, HighLine and LowLine flags are independent; nothing here keeps them
        /// consistent with one another.
        /// </summary>
        private bool acInputLine_Applicable;
        private bool highLine_Applicable;
        private bool lowLine_Applicable;
        private bool analogProg_Applicable;
        private bool list_ramp_Applicable;
        private bool isolationRelay_Applicable;
        private bool parallelMode_Applicable;
        private bool slewMode_Applicable;
        private bool chassisType_Applicable;
        private bool outputSense_Applicable;
        /// <summary>
        /// Only OutputSense_Applicable is switched on here; every other flag keeps the default
        /// false until a caller sets it.
        /// </summary>
        public MiBEAMOptionParams()
        {
            OutputSense_Applicable = true;
        }
        /// <summary>
        /// Each property raises PropertyChanged with its name written as a string literal. Renaming
        /// a property therefore also means updating that string, or bindings stop refreshing.
        /// </summary>
        public bool Source_ModeApplicable
        {
            get { return source_ModeApplicable; }
            set
            {
                source_ModeApplicable = value;
                OnPropertyChanged("Source_ModeApplicable");
            }
        }
        public bool BiDir_ModeApplicable
        {
            get { return bidir_ModeApplicable; }
            set
            {
                bidir_ModeApplicable = value;
                OnPropertyChanged("BiDir_ModeApplicable");
            }
        }
        public bool Eload_ModeApplicable
        {
            get { return eload_ModeApplicable; }
            set
            {
                eload_ModeApplicable = value;
                OnPropertyChanged("Eload_ModeApplicable");
            }
        }

        /// <summary>
        /// The BatSim and BatTest flags are separate, so either, both or neither may be true;
        /// nothing here links them.
        /// </summary>
        public bool BatSim_ModeApplicable
        {
            get { return batsim_ModeApplicable; }
            set
            {
                batsim_ModeApplicable = value;
                OnPropertyChanged("BatSim_ModeApplicable");
            }
        }
        public bool BatTest_ModeApplicable
        {
            get { return battest_ModeApplicable; }
            set
            {
                battest_ModeApplicable = value;
                OnPropertyChanged("BatTest_ModeApplicable");
            }
        }

        public bool Pvsim_ModeApplicable
        {
            get { return pvsim_ModeApplicable; }
            set
            {
                pvsim_ModeApplicable = value;
                OnPropertyChanged("Pvsim_ModeApplicable");
            }
        }
        /// <summary>
        /// The notification names the property, Voltage_ProgApplicable, not the backing field
        /// volt_ProgTypeApplicable.
        /// </summary>
        public bool Voltage_ProgApplicable
        {
            get { return volt_ProgTypeApplicable; }
            set
            {
                volt_ProgTypeApplicable = value;
                OnPropertyChanged("Voltage_ProgApplicable");
            }
        }

        public bool Current_ProgApplicable
        {
            get { return curr_ProgTypeApplicable; }
            set
            {
                curr_ProgTypeApplicable = value;
                OnPropertyChanged("Current_ProgApplicable");
            }
        }

        public bool CV_Applicable
        {
            get
            {
                return cv_Applicable;
            }
            set
            {
                cv_Applicable = value;
                OnPropertyChanged("CV_Applicable");
            }
        }
        public bool CC_Applicable
        {
            get
            {
                return cc_Applicable;
            }
            set
            {
                cc_Applicable = value;
                OnPropertyChanged("CC_Applicable");
            }
        }
        public bool CP_Applicable
        {
            get
            {
                return cp_Applicable;
            }
            set
            {
                cp_Applicable = value;
                OnPropertyChanged("CP_Applicable");
            }
        }
        public bool CR_Applicable
        {
            get
            {
                return cr_Applicable;
            }
            set
            {
                cr_Applicable = value;
                OnPropertyChanged("CR_Applicable");
            }
        }
        public bool CV_SER_Applicable
        {
            get
            {
                return cv_ser_Applicable;
            }
            set
            {
                cv_ser_Applicable = value;
                OnPropertyChanged("CV_SER_Applicable");
            }
        }
        public bool CVCC_Applicable
        {
            get
            {
                return cvcc_Applicable;
            }
            set
            {
                cvcc_Applicable = value;
                OnPropertyChanged("CVCC_Applicable");
            }
        }
        public bool CVCP_Applicable
        {
            get
            {
                return cvcp_Applicable;
            }
            set
            {
                cvcp_Applicable = value;
                OnPropertyChanged("CVCP_Applicable");
            }
        }
        public bool CCCV_Applicable
        {
            get
            {
                return cccv_Applicable;
            }
            set
            {
                cccv_Applicable = value;
                OnPropertyChanged("CCCV_Applicable");
            }
        }
        public bool CCCP_Applicable
        {
            get
            {
                return cccp_Applicable;
            }
            set
            {
                cccp_Applicable = value;
                OnPropertyChanged("CCCP_Applicable");
            }
        }
        public bool CPCC_Applicable
        {
            get
            {
                return cpcc_Applicable;
            }
            set
            {
                cpcc_Applicable = value;
                OnPropertyChanged("CPCC_Applicable");
            }
        }
        public bool CPCV_Applicable
        {
            get
            {
                return cpcv_Applicable;
            }
            set
            {
                cpcv_Applicable = value;
                OnPropertyChanged("CPCV_Applicable");
            }
        }
        /// <summary>
        /// CRCC_Applicable is declared before CRCV_Applicable, while their fields appear in the
        /// opposite order; each property reads and writes only its own field.
        /// </summary>
        public bool CRCC_Applicable
        {
            get
            {
                return crcc_Applicable;
            }
            set
            {
                crcc_Applicable = value;
                OnPropertyChanged("CRCC_Applicable");
            }
        }
        public bool CRCV_Applicable
        {
            get
            {
                return crcv_Applicable;
            }
            set
            {
                crcv_Applicable = value;
                OnPropertyChanged("CRCV_Applicable");
            }
        }
        public bool ACInputLine_Applicable
        {
            get { return acInputLine_Applicable; }
            set
            {
                acInputLine_Applicable = value;
                OnPropertyChanged("ACInputLine_Applicable");
            }
        }
        public bool HighLine_Applicable
        {
            get { return highLine_Applicable; }
            set
            {
                highLine_Applicable = value;
                OnPropertyChanged("HighLine_Applicable");
            }
        }

        public bool LowLine_Applicable
        {
            get { return lowLine_Applicable; }
            set
            {
                lowLine_Applicable = value;
                OnPropertyChanged("LowLine_Applicable");
            }
        }
        public bool AnalogProg_Applicable
        {
            get { return analogProg_Applicable; }
            set
            {
                analogProg_Applicable = value;
                OnPropertyChanged("AnalogProg_Applicable");
            }
        }
        /// <summary>
        /// Unlike the other flags, this setter compares first and raises PropertyChanged only when
        /// the value changes; assigning the current value sends nothing.
        /// </summary>
        public bool List_Ramp_Applicable
        {
            get { return list_ramp_Applicable; }
            set { 
                
                if(list_ramp_Applicable != value) { 
                    list_ramp_Applicable = value; 
                    OnPropertyChanged("List_Ramp_Applicable"); 
                } 
            
            }
        }
        public bool IsolationRelay_Applicable
        {
            get { return isolationRelay_Applicable; }
            set
            {
                isolationRelay_Applicable = value;
                OnPropertyChanged("IsolationRelay_Applicable");
            }
        }
        public bool ParallelMode_Applicable
        {
            get { return parallelMode_Applicable; }
            set
            {
                parallelMode_Applicable = value;
                OnPropertyChanged("ParallelMode_Applicable");
            }
        }
        public bool SlewMode_Applicable
        {
            get { return slewMode_Applicable; }
            set
            {
                slewMode_Applicable = value;
                OnPropertyChanged("SlewMode_Applicable");
            }
        }
        
        public bool ChassisType_Applicable
        {
            get { return chassisType_Applicable; }
            set
            {
                chassisType_Applicable = value;
                OnPropertyChanged("ChassisType_Applicable");
            }
        }

        /// <summary>
        /// Defaults to true because the constructor assigns it through this setter, which also
        /// raises PropertyChanged once during construction.
        /// </summary>
        public bool OutputSense_Applicable
        {
            get { return outputSense_Applicable; }
            set
            {
                outputSense_Applicable = value;
                OnPropertyChanged("OutputSense_Applicable");
            }
        }
    }
}
