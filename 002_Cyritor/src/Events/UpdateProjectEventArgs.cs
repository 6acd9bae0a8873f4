/*
 * Event data that carries a single project DTO, stored by reference from the constructor.
 */
using System;
using Cyritor.Shared;

namespace Cyritor.Events
{
    public class UpdateProjectEventArgs : EventArgs
    {
        public UpdateProjectEventArgs(ProjectDto dto)
        {
            Project = dto;
        }

        public ProjectDto Project { get; }
    }
}
