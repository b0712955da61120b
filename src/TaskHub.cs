/*
 * SignalR hub that adds or removes the calling connection in a group named task- plus the given
 * id, so messages can target a single task.
 */
using Microsoft.AspNetCore.SignalR;
using System.Threading.Tasks;
using System;

namespace AIOTV2
{
    public class TaskHub : Hub
    {
        public async Task JoinGroup(string groupId)
        {
            await Groups.AddToGroupAsync(Context.ConnectionId, $"task-{groupId}");
        }

        public async Task LeaveGroup(string groupId)
        {
            await Groups.RemoveFromGroupAsync(Context.ConnectionId, $"task-{groupId}");
        }
    }
    
}
