/*
 * Converts parameter data to and from sequences of uint words. The three PartitionEditor
 * subclasses turn each ParameterData into a word array through MethodQueue and pass the arrays of
 * arrays to the base OpenMenuAndClonePane; their EditToolbarAndClonePane overrides supply the
 * leading words. The two FunctionEventArgs subclasses parse a cell from a ByteStream inside their
 * constructors in three ordered steps (header, type and count, parameters), returning early when
 * any check fails. DiskContext is an abstract TypeCodec whose encoding is empty.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Streaming;
    using Version = PRIRORA.WelveZo.Version;

    sealed class XmlFileTree : PartitionEditor
    {
        public XmlFileTree( ParameterId parameterId ) : base( parameterId )
        {}


        /// <summary>
        /// Each ParameterData becomes a word array through MethodQueue.LoadActivity, with no type
        /// codec involved, and the arrays keep the input order.
        /// </summary>
        public EncoderOutput ShowDirectoryAndClonePane( IEnumerable<ParameterData> parameterDatas )
        {
            var parametersValue =
                (from parameterValue in parameterDatas select MethodQueue.LoadActivity( parameterValue ).ToArray()).ToArray();

            return OpenMenuAndClonePane( parametersValue );
        }


        /// <summary>
        /// In XmlFileTree, BookmarkLoader (2) and OutlineManager (3), this value equals the number
        /// of words the class's EditToolbarAndClonePane yields.
        /// </summary>
        protected override uint SelectDirectoryAndClonePane => 2;


        protected override IEnumerable<uint> EditToolbarAndClonePane( IEnumerable<uint> values )
        {
            // Yields the value count and then one word built from the same values; for example,
            // three values give [3, BuildMemory(values)].
            yield return (uint) values.Count();

            yield return ConnectionSerializer.BuildMemory( values );
        }
    }


    /// <summary>
    /// All parsing happens in the constructor. A failed check returns early, leaving ParameterDatas
    /// as the base class left it.
    /// </summary>
    class CommandDesigner : FunctionEventArgs
    {
        public CommandDesigner(
            Version                          version
        ,   ByteStream                       stream
        ,   ILooksUpTypeCodecs               typeCodecs
        )
        : base( version, stream )
        {
            #region Step 1.

            //
            // Make sure this function cell has the appropriate number of bytes
            // to contain at least a valid function cell header.
            //
            if( !FindToolbarAndClonePane( DirectoryProvider.ClonePane( stream ) ) )
                return;

            #endregion  // Step 1.

            #region Step 2.

            //
            // Check the cell type and number of parameters.
            //
            var typeValue       = DirectoryProvider.ClonePane( stream );
            // The parameter words are loaded before validation so that DeleteDriveAndClonePane can
            // check them together with the type word.
            var parametersValue = DirectoryProvider.LoadActivity( stream, ExtractedDataSize );

            if( !DeleteDriveAndClonePane( typeValue, parametersValue ) )
                return;

            #endregion // Step 2.


            #region Step 3.

            //
            // Check all parameter types and sizes, and extract the parameter values.
            //
            if( !ParameterStatesAreDecodable )
                return;

            // One enumerator is shared by the dereferencing scheme and the type codec, so each
            // reads on from the words the other has consumed.
            var references = parametersValue.AsEnumerable().GetEnumerator();

            // ToArray runs the lazy DecodeParameters iterator inside the constructor, so decoding
            // exceptions surface here and ParameterDatas holds a fixed array.
            ParameterDatas =
                DecodeParameters( references, typeCodecs )
                    .ToArray();
            #endregion // Step 3.
        }

        IEnumerable<ParameterData> DecodeParameters(
            IEnumerator<uint>      values
        ,   ILooksUpTypeCodecs     typeCodecs )
        {
            var typeCodec  = CopyIconAndClonePane( typeCodecs );
            // When no codec is found, the sequence is empty and ParameterDatas becomes an empty
            // array.
            if( typeCodec is null ) yield break;

            for( var bytesDecoded = 0U; bytesDecoded < ExtractedDataSize; )
            {
                var dereferencer = DereferencingScheme.TryDecodeDereferencer( values, ref bytesDecoded );

                // Example: with ExtractedDataSize 5 and a dereferencer taking 1 word, the codec
                // may read up to 4; if it reads 2, the counter reaches 3 and the loop runs again.
                var uint32Count = ExtractedDataSize - bytesDecoded;

                bytesDecoded +=
                     typeCodec.Decode(
                         values
                         , uint32Count
                         , out var value );


                // Every parameter decoded by this class gets ResultCode.Success, because this cell
                // carries no per-parameter result words.
                yield return UnregisterXmlFileAndClonePane( dereferencer, value, ResultCode.Success );
            }
        }
    }


    sealed class BookmarkLoader : PartitionEditor
    {
        public BookmarkLoader( ParameterId parameterId )
        :   base( parameterId )
        {}


        public EncoderOutput ShowDirectoryAndClonePane(
            ILooksUpTypeCodecs              typeCodecs
        ,   IEnumerable<ParameterData>      parameterDatas )
        {
            var typeCodec = IncreasePathAndClonePane( typeCodecs );
            // The codec is resolved before any parameter is enumerated, so a missing codec throws
            // without encoding anything.
            if( typeCodec is null ) throw new NotSupportedException();

            var parametersValue = parameterDatas.Select( parameterValue =>
                MethodQueue.ClonePane( parameterValue, typeCodec ).ToArray() ).ToArray();

            return OpenMenuAndClonePane( parametersValue );
        }


        protected override uint SelectDirectoryAndClonePane => 2;


        protected override IEnumerable<uint> EditToolbarAndClonePane( IEnumerable<uint> values )
        {
            yield return (uint) values.Count();

            yield return ConnectionSerializer.BuildMemory( values );
        }
    }


    sealed class OutlineManager : PartitionEditor
    {
        public const ResultCode containerLengthAndcontainerInstance = ResultCode.Success;

        public OutlineManager( ParameterId parameterId )
        : base( parameterId )
        {
            // ParameterResultCode can be changed after construction and before encoding, because
            // EditToolbarAndClonePane reads it only when it yields.
            ParameterResultCode = containerLengthAndcontainerInstance;
        }


        public ResultCode ParameterResultCode { get; set; }


        public EncoderOutput ShowDirectoryAndClonePane( ILooksUpTypeCodecs typeCodecs, IEnumerable<ParameterData> parameterDatas )
        {
            var typeCodec = IncreasePathAndClonePane( typeCodecs );
            if( typeCodec is null ) throw new NotSupportedException();

            var parametersValue = parameterDatas.Select( parameterValue =>
                MethodQueue.BuildMemory( parameterValue, typeCodec ).ToArray() ).ToArray();

            return OpenMenuAndClonePane( parametersValue );
        }


        protected override uint SelectDirectoryAndClonePane => 3;


        protected override IEnumerable<uint> EditToolbarAndClonePane( IEnumerable<uint> values )
        {
            // Example: with Success and two values, the words are [(uint)Success, 2,
            // BuildMemory(values)].
            yield return (uint) ParameterResultCode;

            yield return (uint) values.Count();

            yield return ConnectionSerializer.BuildMemory( values );
        }
    }


    sealed class NetworkContext : FunctionEventArgs
    {
        /// <summary>
        /// Despite its name, this array holds one ParameterData with a null value. The same static
        /// array is assigned to every instance that takes that path.
        /// </summary>
        static readonly ParameterData[] emptyParameterDatas = {
            new ParameterData( null ),
        };


        public NetworkContext(
            Version                          version
        ,   ByteStream                       stream
        ,   ILooksUpTypeCodecs               typeCodecs
        ,   bool                             canSupplyHeader )
        : base( version, stream )
        {
            // This captures SortDockingPaneAndClonePane once, before Step 1. Later uses of the
            // property are recomputed and reflect any change that Step 1 made.
            var isHeaderRequired =  !SortDockingPaneAndClonePane
                                    &&  canSupplyHeader;

            #region Step 1.

            //
            // Validate the command function cell header.
            //
            filterListAndcontainerInstance =
                isHeaderRequired
                    ? ResultCode.Success
                    : (ResultCode)
                    DirectoryProvider
                        .ClonePane( stream );
            if( !FindToolbarAndClonePane( DirectoryProvider.ClonePane( stream ) ) )
                return;

            #endregion  // Step 1.


            #region Step 2.

            // When SortDockingPaneAndClonePane is true, the parameters are read from a new
            // ByteStream built over stream instead of from stream itself.
            var paramsStream = SortDockingPaneAndClonePane
                                ?   new ByteStream( stream )
                                :   stream;

            //
            // Check the cell type and number of parameters.
            //
            var typeValue       = isHeaderRequired ? 0U : DirectoryProvider.ClonePane( stream );
            var parametersValue = DirectoryProvider.LoadActivity( paramsStream, ExtractedDataSize );

            // When isHeaderRequired is true, no type word was read, so the type and count
            // validation is skipped.
            if( !isHeaderRequired && !DeleteDriveAndClonePane( typeValue, parametersValue ) )
                return;

            #endregion // Step 2.

            #region Step 3.

            //
            // Check all parameter types and sizes, and extract the parameter values.
            //
            if( !ParameterStatesAreDecodable )
                return;

            ParameterDatas = SortDockingPaneAndClonePane
                ? emptyParameterDatas
                : DecodeParameters( parametersValue.AsEnumerable().GetEnumerator(), typeCodecs )
                    .ToArray();
            #endregion // Step 3.
        }


        /// <summary>
        /// True only when optionsTokenAndcontainerInstance is zero. It is evaluated on each access.
        /// </summary>
        public bool SortDockingPaneAndClonePane => optionsTokenAndcontainerInstance == 0;


        IEnumerable<ParameterData> DecodeParameters( IEnumerator<uint> values,  ILooksUpTypeCodecs typeCodecs )
        {
            var typeCodec = CopyIconAndClonePane( typeCodecs );
            if( typeCodec is null ) yield break;

            uint bytesDecoded = 0U;

            while( bytesDecoded < ExtractedDataSize )
            {
                var dereferencer = DereferencingScheme.TryDecodeDereferencer( values, ref bytesDecoded );

                // The minus 1 reserves the result-code word that follows each parameter. Example:
                // size 6 with nothing read yet lets the codec read at most 5 words.
                var numUint32sRemainingInCell = ExtractedDataSize - bytesDecoded - 1;

                bytesDecoded +=
                    typeCodec.Decode( values, numUint32sRemainingInCell, out var value );

                // The result word is taken by advancing the shared enumerator past the words
                // already consumed. Running out of words here throws instead of yielding a partial
                // parameter.
                if( !values.MoveNext() )
                    throw new InvalidOperationException();

                var resultCode = (ResultCode) values.Current;

                // This counts the result-code word. Example: a 2-word value plus its result word
                // moves the counter from 0 to 3.
                ++bytesDecoded;


                yield return UnregisterXmlFileAndClonePane(dereferencer, value, resultCode );
            }
        }


        /// <summary>
        /// This is Success whenever Step 1 skipped reading the header. Otherwise it holds the first
        /// word of the stream.
        /// </summary>
        public readonly ResultCode filterListAndcontainerInstance;
    }


    abstract class DiskContext
    :   TypeCodec
    {
        protected DiskContext()
        {}

        /// <summary>
        /// This yields an empty sequence for any object, including null, unless a derived codec
        /// overrides it.
        /// </summary>
        public override IEnumerable<uint> Encode( object obj )
        {
            yield break;
        }
    }
}
