namespace PRIRORA.TalbeVik
{
        

        

        /// <summary>Interface for an object that can report on the size of its compressed control and function dictionaries.</summary>
        public interface IReportsAssignerDictionarySizes
        {
                /// <summary>Gets the number of controls in the compressed processor dictionary.</summary>
                int GetControlDictionarySize();

                /// <summary>Gets how many functions are in a processor's functions dictionary.</summary>
                int GetFunctionDictionarySize();
        }
        
}
