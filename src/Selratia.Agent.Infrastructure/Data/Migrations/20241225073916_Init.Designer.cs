using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Selratia.Agent.Infrastructure.Data.Migrations
{
    [DbContext(typeof(AgentDbContext))]
    [Migration("20241225073916_Init")]
    public partial class Init : Migration
    {
        /// <summary>
        /// Empty constructor; the schema operations live in the other partial class file.
        /// </summary>
        public Init()
        {
        }
    }
}
