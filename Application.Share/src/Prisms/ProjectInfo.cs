using Cores.Ioc;
using Prirelin.Net.Entities.Projects;

namespace Application.Share.Prisms
{
    /// <summary>
    /// 启用的项目：OnUpdateProject 从数据库加载，之后由 Project 读取；修改启用的项目后先调用 OnUpdateProject 再发布 UpdateProjectEvent
    /// </summary>
    public static class ProjectInfo
    {
        public static ProjectConfig? Project { get; private set; }

        /// <summary>
        /// 重新加载启用的项目（含流水线位置、配方和两台分档机的档位，按序号排列）；没有启用的项目时为 null
        /// </summary>
        public static ProjectConfig? OnUpdateProject()
        {
            var project = PrismProvider.DB.Queryable<ProjectConfig>()
                .Includes(m => m.FlowLinePositions)
                .Includes(k => k.Ingredients)
                .Includes(x => x.Grading2Trays.Where(h => h.DeviceIndex == 2).ToList())
                .Includes(y => y.GradingTrays.Where(n => n.DeviceIndex == 1).ToList())
                .First(m => m.IsEnabled);
            if (project != null)
            {
                project.FlowLinePositions = project.FlowLinePositions?.OrderBy(x => x.Index).ToList();
                project.GradingTrays = project.GradingTrays?.OrderBy(x => x.Index).ToList();
                project.Grading2Trays = project.Grading2Trays?.OrderBy(x => x.Index).ToList();
            }
            Project = project;
            return Project;
        }
    }
}
