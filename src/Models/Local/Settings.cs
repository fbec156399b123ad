/*
 * Internal settings record that holds an Id and a CheckAppUpdate timestamp.
 */
using System;

namespace SybeFen.Models.Local
{
    class Settings : Base
    {
        public int Id { get; set; }
        public DateTime CheckAppUpdate { get; set; }
    }
}
