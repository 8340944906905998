local registry = require "wrap.registry"
local triple = require "triple.init"
local dialog = require "ui.connectFacebookDialogUI"

local M = {}

local step = 1

function M.GetCurStep()
    return step
end

function M.nextStep()
    step = step + 1
    if step > #triple.GetNewbieConfig() then
        registry.player.newbee = false
    end
end

function M.ShowFacebookDialog()
    dialog.ShowAfterDialog()
end

return M
