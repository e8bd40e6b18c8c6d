using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.SparePartManagement.CodeGenerators
{
    /// <summary>
    /// 编码生成器
    /// </summary>
    public interface ICodeGenerator : ITransientDependency
    {
        /// <summary>
        /// 生成库房编码
        /// </summary>
        /// <returns></returns>
        Task<string> GenerateStoreRoomCodeAsync();

        /// <summary>
        /// 生成备件编码
        /// </summary>
        /// <returns></returns>
        Task<string> GenerateSparePartCodeAsync();
    }
}
