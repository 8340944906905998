local log = require "core.log"

local M = {}

function M.SwitchTo(name)
    M.scene = name
    log.debug("cloud: " .. name)
end

return M
