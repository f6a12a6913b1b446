/*
 * Mutable holder for the five values that name an assigner function, which ToNetworkFunctionId
 * combines into a NetworkFunctionId. Fields left unset keep their defaults: zero for the numbers
 * and enums, and null for FuncName.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.VirtualKeyboard
{
    public class AssignerFunctionSpecifier
    {
        AssignerFunctionLocation m_funcLocation;
        AssignerRegularity m_funcRegularity;
        int m_funcRegular;
        int m_funcIndex;
        string m_funcName;

        public AssignerFunctionSpecifier()
        {
        }

        public AssignerFunctionLocation FuncLocation
        {
            get { return m_funcLocation; }
            set { m_funcLocation = value; }
        }

        public AssignerRegularity FuncRegularity
        {
            get { return m_funcRegularity; }
            set { m_funcRegularity = value; }
        }

        public int FuncRegular
        {
            get { return m_funcRegular; }
            set { m_funcRegular = value; }
        }

        public int FuncIndex
        {
            get { return m_funcIndex; }
            set { m_funcIndex = value; }
        }

        public string FuncName
        {
            get { return m_funcName; }
            set { m_funcName = value; }
        }

        /// <summary>
        /// Each call builds a new NetworkFunctionId from the current values, passing them in the
        /// order name, regularity, regular, index, location, which differs from the order the
        /// fields are declared in.
        /// </summary>
        public NetworkFunctionId ToNetworkFunctionId()
        {
            return new NetworkFunctionId(FuncName, FuncRegularity, FuncRegular, FuncIndex, FuncLocation);
        }
    }
}
