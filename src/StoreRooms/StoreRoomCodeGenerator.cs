using Jalrinix.SparePartManagement.CodeGenerators;
using Microsoft.Extensions.Options;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.SparePartManagement.StoreRooms
{
    /// <summary>
    /// 房间编码生成器
    /// </summary>
    public class StoreRoomCodeGenerator : IStoreRoomCodeGenerator, ITransientDependency
    {
        private readonly IStoreRoomRepository _storeRoomRepository;

        protected StoreRoomOptions Options { get; }
        public StoreRoomCodeGenerator(IOptions<StoreRoomOptions> options, IStoreRoomRepository storeRoomRepository)
        {
            Options = options.Value;
            _storeRoomRepository = storeRoomRepository;
        }

        public async Task<string> GenerateAsync()
        {
            // The number is the highest storeroom code number plus one.
            var lastNumber = CodeNumbers.GetLast((await _storeRoomRepository.GetQueryableAsync().ConfigureAwait(false)).Select(x => x.Code), Options.RoomCodePrdfix);
            // With the defaults and "S04" the highest, this gives "S05". PadLeft never truncates,
            // so after "S99" it gives "S100".
            return Options.RoomCodePrdfix + (lastNumber + 1).ToString().PadLeft(Options.RoomCodeLength, '0');
        }
    }
}
