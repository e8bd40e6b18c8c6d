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
            // The number is the current storeroom count plus one.
            var roomCount = await _storeRoomRepository.GetCountAsync().ConfigureAwait(false);
            // With the defaults and 4 rooms, this gives "S05". PadLeft never truncates, so 99
            // rooms gives "S100".
            return Options.RoomCodePrdfix + (roomCount + 1).ToString().PadLeft(Options.RoomCodeLength, '0');
        }
    }
}
