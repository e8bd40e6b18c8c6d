using System;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.StoreRooms;
using Microsoft.Extensions.Options;

namespace Jalrinix.SparePartManagement.CodeGenerators
{
    /// <summary>
    /// 编码生成器配置项
    /// </summary>
    public class CodeGenerateOptions
    {
        /// <summary>
        /// 机房编码前缀
        /// </summary>
        public string RoomCodePrdfix { get; set; } = "S";

        /// <summary>
        /// Minimum digits after the prefix; longer numbers are not cut.
        /// </summary>
        public int RoomCodeLength { get; set; } = 2;

        /// <summary>
        /// 备件编码前缀
        /// </summary>
        public string SparePartCodePrdfix { get; set; } = "P";
        /// <summary>
        /// 前缀后面5位自动生成
        /// </summary>
        public int SparePartCodeLength { get; set; } = 5;
    }
    /// <summary>
    /// Builds codes as prefix plus one more than the highest number in use, zero padded.
    /// </summary>
    public class DefaultCodeGenerator : ICodeGenerator
    {
        public DefaultCodeGenerator(IOptions<CodeGenerateOptions> options,

            IStoreRoomRepository storeRoomRepository,
            IProductRepository productRepository)
        {
            _storeRoomRepository = storeRoomRepository;
            _productRepository = productRepository;
            Options = options.Value;
        }

        private IStoreRoomRepository _storeRoomRepository;
        private IProductRepository _productRepository;
        protected CodeGenerateOptions Options { get; }

        public async Task<string> GenerateStoreRoomCodeAsync()
        {
            var lastNumber = CodeNumbers.GetLast((await _storeRoomRepository.GetQueryableAsync().ConfigureAwait(false)).Select(x => x.Code), Options.RoomCodePrdfix);
            // With "S07" the highest and length 2 this gives "S08"; after "S120" it gives "S121".
            return Options.RoomCodePrdfix + (lastNumber + 1).ToString().PadLeft(Options.RoomCodeLength, '0');
        }
        public async Task<string> GenerateSparePartCodeAsync()
        {
            var lastNumber = CodeNumbers.GetLast((await _productRepository.GetQueryableAsync().ConfigureAwait(false)).Select(x => x.ProductCode), Options.SparePartCodePrdfix);
            // The number comes from the table, so two calls before an insert return the same code.
            return Options.SparePartCodePrdfix + (lastNumber + 1).ToString().PadLeft(Options.SparePartCodeLength, '0');
        }
    }
}
