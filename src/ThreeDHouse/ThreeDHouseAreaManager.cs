/*
 * Turns a 3D warehouse area layout into store-room records: it numbers new areas and, on request,
 * creates or renames the area's linked StoreRoom and mirrors its aisles, shelf groups and bins as
 * three levels of StoreRoomArea. UpdateToStoreRoomAsync drives the sync in its own unit of work,
 * collecting areas to delete, update and insert in lists that GetDeletedAreas and
 * CreateOrUpdateRoomArea fill, then writes them all before saving the area with its room link. Bin
 * codes are looked up as product category codes and attached to the bins' areas.
 */
using Jalrinix.SparePartManagement.CodeGenerators;
using Jalrinix.SparePartManagement.ProductCategories;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Jalrinix.SparePartManagement.StoreRooms;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Domain.Services;
using Volo.Abp.Uow;

namespace Jalrinix.SparePartManagement.ThreeDHouse
{
    public class ThreeDHouseAreaManager : DomainService, IThreeDHouseAreaManager
    {
        private readonly IThreeDHouseAreaRepository _areaRepository;
        private readonly IStoreRoomRepository _storeRoomRepository;
        private readonly IStoreRoomAreaRepository _storeRoomAreaRepository;
        private readonly IProductCategoryRepository _productCategoryRepository;

        /// <summary>
        /// Opens a separate unit of work for the store-room sync.
        /// </summary>
        protected IUnitOfWorkManager UnitOfWorkManager { get; set; }

        public ThreeDHouseAreaManager(
            IUnitOfWorkManager unitOfWorkManager, 
            IThreeDHouseAreaRepository areaRepository, 
            IStoreRoomRepository storeRoomRepository, 
            IStoreRoomAreaRepository storeRoomAreaRepository,
            IProductCategoryRepository productCategoryRepository)
        {
            UnitOfWorkManager = unitOfWorkManager;
            _areaRepository = areaRepository;
            _storeRoomRepository = storeRoomRepository;
            _storeRoomAreaRepository = storeRoomAreaRepository;
            _productCategoryRepository = productCategoryRepository;
        }

        /// <summary>
        /// Numbers from the highest area number plus one, padded to three digits: "041" gives
        /// "042", and "999" gives "1000" unpadded.
        /// </summary>
        public async Task<string> GetNextNoAsync()
        {
            long lastNo = CodeNumbers.GetLast((await _areaRepository.GetQueryableAsync().ConfigureAwait(false)).Select(x => x.No), "");
            return ((lastNo + 1).ToString() ?? "").PadLeft(ThreeDHouseArea.NoLength, '0');
        }

        /// <summary>
        /// Begin(true) asks for a new unit of work separate from any caller's; CompleteAsync at the
        /// end saves what it still holds.
        /// </summary>
        public virtual async Task<ThreeDHouseArea> UpdateToStoreRoomAsync(System.Guid areaId)
        {
            using(var uow = UnitOfWorkManager.Begin(true))
            {
                var entity = await _areaRepository.FindAsync(areaId).ConfigureAwait(false);

                // 创建或修改仓库房间
                StoreRoom room;
                // A room is created when the area has no linked room or when the linked id finds
                // no room; otherwise the existing room only takes the area's current name.
                if (entity.StoreRoomId == null)
                {
                    room = await CreateRoomAsync(entity).ConfigureAwait(false);
                }
                else
                {
                    room = await _storeRoomRepository.FindAsync(entity.StoreRoomId.Value).ConfigureAwait(false);
                    if(room == null)
                    {
                        room = await CreateRoomAsync(entity).ConfigureAwait(false);
                    }
                    else
                    {
                        room.Name = entity.Name;
                        await _storeRoomRepository.UpdateAsync(room, true).ConfigureAwait(false);
                    }
                }

                // The link is set before the area is saved at the end, so a newly created room
                // stays attached on later calls.
                entity.SetStoreRoomId(room.Id);

                // 创建或修改仓库分区
                var newAreas = new List<StoreRoomArea>();
                var oldAreas = new List<StoreRoomArea>();
                var deletedAreas = new List<StoreRoomArea>();
                // For example, if the room holds level-1 areas 001 and 002 but the layout's aisles
                // are numbered only 001, area 002 goes into deletedAreas; the same check runs for
                // groups at level 2 and bins at level 3.
                var roomAreas = await _storeRoomAreaRepository.GetListByRoomIdAsync(room.Id).ConfigureAwait(false);
                // Areas of each level whose code no longer matches any aisle, group or bin number
                // anywhere in the layout are marked for deletion.
                GetDeletedAreas(entity.Stores.Select(x => x.No), 1, deletedAreas, roomAreas);/*删除的*/
                GetDeletedAreas(entity.Stores.SelectMany(x => x.Groups).Select(x => x.No), 2, deletedAreas, roomAreas);/*删除的*/
                GetDeletedAreas(entity.Stores.SelectMany(x => x.Groups).SelectMany(x => x.Bins).Select(x => x.No), 3, deletedAreas, roomAreas);/*删除的*/
                // Walks aisle, then group, then bin, passing each parent's area id down so groups
                // hang under aisles and bins under groups; new areas get their ids before insert,
                // so children can reference them at once.
                foreach (var store in entity.Stores)
                {
                    // 巷道
                    var roomArea = await CreateOrUpdateRoomArea(room.Id, store.No, store.Name, newAreas, oldAreas).ConfigureAwait(false);

                    foreach (var group in store.Groups)
                    {
                        // 货架区域
                        var groupRoomArea = await CreateOrUpdateRoomArea(room.Id, group.No, group.Name, newAreas, oldAreas, roomArea.Id).ConfigureAwait(false);

                        foreach (var bin in group.Bins)
                        {
                            // The bin's Code doubles as a product category code to attach to its
                            // area.
                            await CreateOrUpdateRoomArea(room.Id, bin.No, bin.Name, newAreas, oldAreas, groupRoomArea.Id, bin.Code).ConfigureAwait(false);
                        }
                    }
                }
                // Deletes run first, then updates, then inserts; newAreas was filled in traversal
                // order, so each new parent is inserted before its children.
                await _storeRoomAreaRepository.DeleteManyAsync(deletedAreas).ConfigureAwait(false);
                foreach (StoreRoomArea area in oldAreas)
                    await _storeRoomAreaRepository.UpdateAsync(area, true).ConfigureAwait(false);
                foreach (StoreRoomArea area in newAreas)
                    await _storeRoomAreaRepository.InsertAsync(area, true).ConfigureAwait(false);

                // Persists the area with the StoreRoomId set above.
                await _areaRepository.UpdateAsync(entity, true).ConfigureAwait(false);
                await uow.CompleteAsync().ConfigureAwait(false);

                return entity;
            }
            

        }

        /// <summary>
        /// 取得已被删除的区域
        /// </summary>
        /// <param name="areaCodes"></param>
        /// <param name="level"></param>
        /// <param name="deletedAreas"></param>
        /// <param name="roomAreas"></param>
        private static void GetDeletedAreas(IEnumerable<string> areaCodes, int level, List<StoreRoomArea> deletedAreas, List<StoreRoomArea> roomAreas)
        {
            var areas = roomAreas.Where(x => x.Level == level && !areaCodes.Contains(x.AreaCode)).ToList();
            deletedAreas.AddRange(areas);
        }

        /// <summary>
        /// Looks an area up by code alone, not by room, so an existing area with that code is
        /// renamed and queued in oldAreas while its room and parent stay as they were; an unknown
        /// code gives a new area queued in newAreas. A category is added only when categoryCode is
        /// non-blank and a category with that code exists.
        /// </summary>
        private async Task<StoreRoomArea> CreateOrUpdateRoomArea(System.Guid roomId, string areaCode, string areaName, 
            List<StoreRoomArea> newAreas, List<StoreRoomArea> oldAreas, System.Guid? parentId = null, string categoryCode = null)
        {
            System.Guid? categoryId = null;
            if(!string.IsNullOrWhiteSpace(categoryCode))
            {
                var category = await _productCategoryRepository.FindByCodeAsync(categoryCode).ConfigureAwait(false);
                categoryId = category?.Id ?? null;
            }
            var roomArea = await _storeRoomAreaRepository.FindByAreaCodeAsync(areaCode).ConfigureAwait(false);
            if (roomArea == null)
            {
                roomArea = new StoreRoomArea(GuidGenerator.Create(), roomId, areaName, parentId).SetAreaCode(areaCode);
                newAreas.Add(roomArea);
            }
            else
            {
                roomArea.AreaName = areaName;
                oldAreas.Add(roomArea);
            }
            if (categoryId.HasValue)
            {
                roomArea.AddCategory(categoryId.Value);
            }
            return roomArea;
        }


        /// <summary>
        /// Builds the room from the area's name and number, marks it not editable and saves it at
        /// once, so its id can be linked and used as the parent of the areas.
        /// </summary>
        private async Task<StoreRoom> CreateRoomAsync(ThreeDHouseArea entity)
        {
            var room = new StoreRoom(GuidGenerator.Create(), entity.Name, entity.No, true, entity.Name);
            room.SetIsEditable(false);

            room = await _storeRoomRepository.InsertAsync(room, true).ConfigureAwait(false);

            return room;
        }
    }
}
