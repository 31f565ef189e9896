/*
 * Adds a role id to the fields inherited from RegisterViewModel, so one admin form model carries
 * both.
 */
using DataAccess.Models;
using SchoolBoardApp.Models;
using System.ComponentModel.DataAnnotations;

namespace SchoolBoardApp.Areas.Admin.Models
{
    public class UserViewModel : RegisterViewModel
    {
        public UserViewModel() { }

        public int RoleId { get; set; }
    }
}
