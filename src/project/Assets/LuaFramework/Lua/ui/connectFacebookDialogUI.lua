local log = require "core.log"

local M = {}

function M.ShowAfterDialog()
    M.shown = true
    log.debug("facebook dialog shown")
end

return M
